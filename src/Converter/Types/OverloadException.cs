namespace Briraria.Platform.Converter.Types;

/// <summary>
/// A conversion refused because the converter is overloaded.
/// </summary>
public class OverloadException : Exception
{
}
