using Aspose;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

/// <summary>
/// What the file converters share: the overwrite rule and the PDF settings of the engine.
/// </summary>
internal static class PdfExport
{
    /// <summary>
    /// True when the output exists and may not be overwritten, so nothing is converted.
    /// </summary>
    public static bool Skip(ILogger logger, string output, bool overwrite)
    {
        if (overwrite || !File.Exists(output))
            return false;

        logger.LogInformation("Файл {file} уже существует, конвертация не выполнена", output);
        return true;
    }

    /// <summary>
    /// A PDF/A format decides the file's standard; a plain PDF is written in the version asked for.
    /// </summary>
    public static T Options<T>(T options, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        where T : PdfSaveOptionsBase
    {
        options.Compliance = pdfFormat switch
        {
            PdfFormat.PdfA1b => PdfCompliance.PdfA1b,
            PdfFormat.PdfA2b => PdfCompliance.PdfA2b,
            PdfFormat.PdfA3b => PdfCompliance.PdfA3b,
            _ => pdfVersion switch
            {
                PdfVersion.Pdf15 => PdfCompliance.Pdf15,
                PdfVersion.Pdf16 => PdfCompliance.Pdf16,
                _ => PdfCompliance.Pdf
            }
        };
        options.OptimizeOutput = pdfExportOptimize > 0;
        return options;
    }
}
