using Aspose.Words;

namespace Briraria.Platform.Converter.Helpers;

using Settings = Briraria.Platform.Converter.Module.Settings;

/// <summary>
/// Registers with the Word engine the hyphenation dictionaries (hyph_&lt;language&gt;.dic) kept in
/// the work folder's "hyphenation" folder, and unregisters them again.
/// </summary>
public static class HyphenationHelper
{
    private static readonly List<string> _languages = new List<string>();

    public static void LoadHyphenationDictionary()
    {
        var folder = Path.Combine(Settings.Current.WorkDir, "hyphenation");
        if (!Directory.Exists(folder))
            return;

        foreach (var file in Directory.EnumerateFiles(folder, "hyph_*.dic"))
        {
            // hyph_ru_RU.dic gives ru-RU
            var language = Path.GetFileNameWithoutExtension(file).Substring("hyph_".Length).Replace('_', '-');
            Hyphenation.RegisterDictionary(language, file);
            _languages.Add(language);
        }
    }

    public static void UnLoadHyphenationDictionary()
    {
        foreach (var language in _languages)
            Hyphenation.UnregisterDictionary(language);
        _languages.Clear();
    }
}
