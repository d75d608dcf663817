using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

/// <summary>
/// Draws the image on one PDF page of the image's size.
/// </summary>
public static class SkiaSharpImageConverter
{
    /// <param name="pdfVersion">Not used: the engine writes one PDF version only.</param>
    public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        if (PdfExport.Skip(logger, output, overwrite))
            return;

        using var image = SKImage.FromEncodedData(input) ?? throw new InvalidDataException($"Не удалось прочитать изображение {input}");
        using var stream = File.Create(output);
        var metadata = new SKDocumentPdfMetadata
        {
            PdfA = pdfFormat != PdfFormat.Pdf,
            // 101 keeps the image lossless; lower values compress it as JPEG
            EncodingQuality = pdfExportOptimize > 0 ? 75 : 101
        };
        using var document = SKDocument.CreatePdf(stream, metadata);
        document.BeginPage(image.Width, image.Height).DrawImage(image, 0, 0, SKSamplingOptions.Default);
        document.EndPage();
        document.Close();
    }
}
