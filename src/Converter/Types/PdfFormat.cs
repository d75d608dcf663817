namespace Briraria.Platform.Converter.Types;

/// <summary>
/// The PDF standards the engine writes: plain PDF or a PDF/A level.
/// </summary>
public enum PdfFormat
{
    Pdf,
    PdfA1b,
    PdfA2b,
    PdfA3b
}
