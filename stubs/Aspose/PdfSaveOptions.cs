// Part of the Aspose stand-in: the PDF settings that each product's save options carry.
namespace Aspose
{
    /// <summary>
    /// The PDF standards the engine writes; each value is LibreOffice's SelectPdfVersion.
    /// </summary>
    public enum PdfCompliance
    {
        Pdf = 0,
        PdfA1b = 1,
        PdfA2b = 2,
        PdfA3b = 3,
        Pdf15 = 15,
        Pdf16 = 16
    }

    public abstract class PdfSaveOptionsBase
    {
        public PdfCompliance Compliance { get; set; }

        /// <summary>
        /// Makes the file smaller by lowering the resolution of its images.
        /// </summary>
        public bool OptimizeOutput { get; set; }

        /// <summary>
        /// Folder for the work files; the system temp folder when null.
        /// </summary>
        public string TempFolder { get; set; }

        internal void Save(string input, string output, string filter, string inFilter = null)
            => StandIns.LibreOffice.ConvertToPdf(input, output, filter, (int)Compliance, OptimizeOutput, TempFolder, inFilter);
    }
}
