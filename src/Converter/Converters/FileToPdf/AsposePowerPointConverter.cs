/*
 * Converts a presentation to PDF. If the output exists and overwrite is off, nothing happens;
 * otherwise the presentation is loaded and saved with PdfExport's compliance and optimization
 * settings applied to the options.
 */
using Aspose.Slides;
using Aspose.Slides.Export;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

public static class AsposePowerPointConverter
{
    public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        if (PdfExport.Skip(logger, output, overwrite))
            return;

        new Presentation(input).Save(output, PdfExport.Options(new PdfOptions(), pdfFormat, pdfVersion, pdfExportOptimize));
    }
}
