/*
 * Converts a plain-text file to PDF by passing it to the Word converter with the Text load format,
 * which then does the overwrite check and settings.
 */
using Aspose.Words;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

public static class AsposeTextConverter
{
    public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        AsposeWordConverter.Convert(logger, input, output, overwrite, LoadFormat.Text, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
