// Stand-in for Aspose.Cells: workbooks saved as PDF through LibreOffice Calc.
namespace Aspose.Cells
{
    public class Workbook
    {
        private readonly string _fileName;

        public Workbook(string fileName)
        {
            _fileName = fileName;
        }

        public void Save(string fileName, PdfSaveOptions saveOptions)
            => saveOptions.Save(_fileName, fileName, "calc_pdf_Export");
    }

    public class PdfSaveOptions : PdfSaveOptionsBase
    {
    }
}
