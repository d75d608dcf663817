/*
 * Lists the file extensions the converter accepts, one array per document family.
 */
namespace Briraria.Platform.Settings.Converter
{
    /// <summary>
    /// The arrays have public setters, so callers can replace a whole family's list after building
    /// the object.
    /// </summary>
    public class SupportedFormat
    {
        public string[] WordExt { get; set; }
        public string[] TextExt { get; set; }
        public string[] ExcelExt { get; set; }
        public string[] PowerPointExt { get; set; }
        public string[] ImageExt { get; set; }
        public string[] HtmlExt { get; set; }
        public string[] TaskExt { get; set; }

        /// <summary>
        /// Builds a fresh instance with new arrays on each call, so changing one result never
        /// affects another. Every extension is lowercase with a leading dot, and task files use the
        /// ".tsk" extension.
        /// </summary>
        public static SupportedFormat Default()
        {
            return new SupportedFormat
            {
                WordExt = new string[] { ".doc", ".docx", ".docm", ".rtf", ".odt" },
                TextExt = new string[] { ".txt" },
                ExcelExt = new string[] { ".xls", ".xlsx", ".xlsm", ".ods" },
                PowerPointExt = new string[] { ".ppt", ".pptx", ".pptm" },
                ImageExt = new string[] { ".tiff", ".tif", ".jpg", ".jpeg", ".png", ".bmp", ".cgm", ".gif", ".svg" },
                HtmlExt = new string[] { ".html", ".htm" },
                TaskExt = new string[] { ".tsk" }
            };
        }
    }
}
