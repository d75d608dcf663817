namespace Briraria.Platform.Converter.Localization;

/// <summary>
/// Tails appended to the module's messages: {0} the file, {1} the output extension, {2} details.
/// </summary>
public static class GlobalLocalizedParams
{
    public static string Template0 => ": {0}. ";

    public static string Template0dir1 => ": {0} -> {1}";

    public static string Template0dir1a2 => ": {0} -> {1}. {2}";
}
