namespace Briraria.Platform.Converter.Types;

/// <summary>
/// The PDF versions the engine writes; Default leaves the choice to the engine.
/// </summary>
public enum PdfVersion
{
    Default,
    Pdf15,
    Pdf16
}
