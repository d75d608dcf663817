/*
 * Converts HTML to PDF by passing it to the Word converter with the HTML load format, so the
 * overwrite check and PDF settings are applied there.
 */
using Aspose.Words;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

public static class AsposeHtmlConverter
{
    public static void ConvertByWord(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        AsposeWordConverter.Convert(logger, input, output, overwrite, LoadFormat.Html, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
