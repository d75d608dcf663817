/*
 * Converts Word documents to PDF, and through the internal overload also HTML and plain text. The
 * public overload auto-detects the format. Both check overwrite first, then load the file, set the
 * memory options and apply PdfExport's settings before saving.
 */
using Aspose.Words;
using Aspose.Words.Saving;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

public static class AsposeWordConverter
{
    public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize, bool useMemoryOptimization, string tempFolderForMemory)
    {
        // Auto leaves detecting the input's format to the engine, unlike the HTML and text
        // callers.
        Convert(logger, input, output, overwrite, LoadFormat.Auto, pdfFormat, pdfVersion, pdfExportOptimize, useMemoryOptimization, tempFolderForMemory);
    }

    /// <summary>
    /// Loads the input as the given format, so HTML and plain text go through the same engine.
    /// </summary>
    internal static void Convert(ILogger logger, string input, string output, bool overwrite, LoadFormat loadFormat, PdfFormat pdfFormat,
        PdfVersion pdfVersion, int pdfExportOptimize, bool useMemoryOptimization = false, string tempFolderForMemory = null)
    {
        if (PdfExport.Skip(logger, output, overwrite))
            return;

        var document = new Document(input, new LoadOptions { LoadFormat = loadFormat });
        // The memory options are set first; PdfExport.Options only adds compliance and
        // optimization, so these values survive.
        var options = new PdfSaveOptions { MemoryOptimization = useMemoryOptimization, TempFolder = tempFolderForMemory };
        document.Save(output, PdfExport.Options(options, pdfFormat, pdfVersion, pdfExportOptimize));
    }
}
