/*
 * Classifies a file as MsOffice, MyOfficeWord or MyOfficeExcel. It unpacks the file as a zip
 * archive and searches docProps/app.xml for a marker string. The constructor does this once and
 * stores the result in TypeFileMyOffice. IsModuleLoaded separately reports whether an assembly
 * with the given name is loaded in the current AppDomain.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;

namespace Briraria.Platform.Converter.Module.Helpers;

public class MyOfficeDetectHelper
{
    public TypeFileMyOffice TypeFileMyOffice;

    public MyOfficeDetectHelper(string input)
        => TypeFileMyOffice = IsMyOfficeDocument(input, new string[] { ".doc", ".docx", ".docm", ".xls", ".xlsx", ".xlsm" });

    public bool IsModuleLoaded()
        => AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "Briraria.Platform.Converter.MyOffice.Module");

    private TypeFileMyOffice IsMyOfficeDocument(string input, string[] extensions)
    {

        try
        {
            TypeFileMyOffice type = TypeFileMyOffice.MsOffice;
            // The extension is lower-cased, so .DOCX matches. Other extensions skip unpacking and
            // stay MsOffice.
            var ext = Path.GetExtension(input).ToLower();
            if (extensions.Contains(ext))
            {
                // useTempDir runs the lambda synchronously. The captured type is therefore set
                // before the method returns, and the unpacked files are deleted afterwards.
                PathHelper.useTempDir((tempDir) =>
                {
                    // Генерируем уникальный путь к временной директории
                    var tempPath = Path.Combine(tempDir, Guid.NewGuid().ToString());

                    // Распаковываем документ во временную директорию
                    using (var zip = ZipFile.OpenRead(input))
                    {
                        zip.ExtractToDirectory(tempPath);
                    }
                    // Проверяем содержимое файла app.xml
                    var appXmlPath = Path.Combine(tempPath, "docProps", "app.xml");
                    if (File.Exists(appXmlPath) && File.ReadAllText(appXmlPath).Contains("MyOffice", StringComparison.OrdinalIgnoreCase))
                    {
                        if (new string[] { ".xls", ".xlsx", ".xlsm" }.Contains(ext))
                            type = TypeFileMyOffice.MyOfficeExcel;
                        else
                            type = TypeFileMyOffice.MyOfficeWord;
                    }
                });
            }

            return type;
        }
        catch (Exception)
        {
            // Any failure, including an input that is not a zip archive, falls back to MsOffice.
            return TypeFileMyOffice.MsOffice;
        }
    }
}
