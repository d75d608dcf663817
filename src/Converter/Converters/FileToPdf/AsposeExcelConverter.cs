/*
 * Converts a spreadsheet to PDF. It returns early when the output exists and overwrite is off;
 * otherwise it loads the workbook and saves it with the shared PdfExport settings.
 */
using Aspose.Cells;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

public static class AsposeExcelConverter
{
    public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        if (PdfExport.Skip(logger, output, overwrite))
            return;

        new Workbook(input).Save(output, PdfExport.Options(new PdfSaveOptions(), pdfFormat, pdfVersion, pdfExportOptimize));
    }
}
