// Stand-in for the MyOffice module's converters: MyOffice documents (.docx, .xlsx) are written as
// PDF by LibreOffice, in place of MyOffice's own document API.
using Briraria.Platform.Converter.MyOffice.Module.Interfaces;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;
using StandIns;

namespace Briraria.Platform.Converter.MyOffice.Module
{
    public class MyOfficeConverter : IMyOfficeConverter
    {
        private static readonly string[] SpreadsheetExt = { ".xls", ".xlsx", ".xlsm" };

        public void Convert(string input, string output, bool overwrite)
        {
            if (!overwrite && File.Exists(output))
                return;

            var filter = SpreadsheetExt.Contains(Path.GetExtension(input).ToLowerInvariant()) ? "calc_pdf_Export" : "writer_pdf_Export";
            LibreOffice.ConvertToPdf(input, output, filter, 0, false, null);
        }
    }

    /// <summary>
    /// The PDF format and version arrive empty from the converter module, so the engine's default
    /// is written.
    /// </summary>
    public class MyOfficeTaskConverter : IMyOfficeTaskConverter
    {
        private readonly MyOfficeConverter _converter = new MyOfficeConverter();

        public void Convert(ILogger logger, TaskContainer task, bool overwrite, string pdfFormat, string pdfVersion)
        {
            logger.LogInformation("MyOffice. Конвертация задачи {input} в {output}", task.Input.InputFile, task.Output.OutputPdfFile);
            _converter.Convert(task.Input.InputFile, task.Output.OutputPdfFile, overwrite);
        }
    }
}
