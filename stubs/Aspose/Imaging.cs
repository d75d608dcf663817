// Stand-in for Aspose.Imaging: images saved as PDF through LibreOffice Draw.
namespace Aspose.Imaging
{
    public class Image
    {
        private readonly string _fileName;

        private Image(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Reads nothing, unlike Aspose.Imaging; missing files fail at Save.
        /// </summary>
        public static Image Load(string fileName) => new Image(fileName);

        public void Save(string fileName, ImageOptions.PdfOptions options)
            => options.Save(_fileName, fileName, "draw_pdf_Export");
    }
}

namespace Aspose.Imaging.ImageOptions
{
    public class PdfOptions : PdfSaveOptionsBase
    {
    }
}
