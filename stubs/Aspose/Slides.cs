// Stand-in for Aspose.Slides: presentations saved as PDF through LibreOffice Impress.
namespace Aspose.Slides
{
    public class Presentation
    {
        private readonly string _fileName;

        public Presentation(string fileName)
        {
            _fileName = fileName;
        }

        public void Save(string fileName, Export.PdfOptions options)
            => options.Save(_fileName, fileName, "impress_pdf_Export");
    }
}

namespace Aspose.Slides.Export
{
    public class PdfOptions : PdfSaveOptionsBase
    {
    }
}
