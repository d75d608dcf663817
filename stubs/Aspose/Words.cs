// Stand-in for Aspose.Words: documents (Word, HTML, text) saved as PDF through LibreOffice Writer,
// the font sources and the hyphenation dictionaries.
using System.Collections.Concurrent;

namespace Aspose.Words
{
    public enum LoadFormat
    {
        Auto,
        Html,
        Text
    }

    public class LoadOptions
    {
        public LoadFormat LoadFormat { get; set; }
    }

    public class Document
    {
        private readonly string _fileName;
        private readonly LoadOptions _loadOptions;

        /// <summary>
        /// Unlike Aspose.Words, which loads the file here, this stub reads nothing until Save.
        /// </summary>
        public Document(string fileName, LoadOptions loadOptions = null)
        {
            _fileName = fileName;
            _loadOptions = loadOptions ?? new LoadOptions();
        }

        public void Save(string fileName, Saving.PdfSaveOptions saveOptions)
        {
            saveOptions.Save(_fileName, fileName, "writer_pdf_Export",
                _loadOptions.LoadFormat switch
                {
                    LoadFormat.Html => "HTML (StarWriter)",
                    LoadFormat.Text => "Text (encoded):UTF8",
                    _ => null
                });
        }
    }

    public static class Hyphenation
    {
        private static readonly ConcurrentDictionary<string, string> _dictionaries = new();

        public static void RegisterDictionary(string language, string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("File not found", fileName);
            _dictionaries[language] = fileName;
        }

        public static void UnregisterDictionary(string language) => _dictionaries.TryRemove(language, out _);
    }
}

namespace Aspose.Words.Saving
{
    public class PdfSaveOptions : PdfSaveOptionsBase
    {
        /// <summary>
        /// Ignored by this stub; Aspose.Words uses it to cut memory while saving.
        /// </summary>
        public bool MemoryOptimization { get; set; }
    }
}

namespace Aspose.Words.Fonts
{
    public abstract class FontSourceBase
    {
    }

    public class FolderFontSource : FontSourceBase
    {
        /// <summary>
        /// Arguments are ignored here; Aspose.Words reads fonts from the folder.
        /// </summary>
        public FolderFontSource(string folderPath, bool scanSubfolders, int priority)
        {
        }
    }

    public class FontSettings
    {
        private FontSourceBase[] _sources = Array.Empty<FontSourceBase>();

        public static FontSettings DefaultInstance { get; } = new FontSettings();

        public FontSourceBase[] GetFontsSources() => _sources;

        public void SetFontsSources(FontSourceBase[] sources) => _sources = sources;
    }
}
