/*
 * Converts an image to PDF through the imaging engine. It stops when the output already exists and
 * overwrite is off; otherwise it loads the image and saves it with the compliance and optimization
 * settings from PdfExport.
 */
using Aspose.Imaging;
using Aspose.Imaging.ImageOptions;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

public static class AsposeImageConverter
{
    public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        if (PdfExport.Skip(logger, output, overwrite))
            return;

        Image.Load(input).Save(output, PdfExport.Options(new PdfOptions(), pdfFormat, pdfVersion, pdfExportOptimize));
    }
}
