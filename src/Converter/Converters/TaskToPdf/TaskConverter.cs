using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.TaskToPdf;

/// <summary>
/// Converts a task's input to its output PDF. Task inputs are Word documents and templates, so
/// they go through the Word engine.
/// </summary>
public static class TaskConverter
{
    public static void Convert(ILogger logger, TaskContainer task, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        Convert(logger, task, overwrite, pdfFormat, pdfVersion, pdfExportOptimize, false, null);
    }

    public static void Convert(ILogger logger, TaskContainer task, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize, bool useMemoryOptimization, string tempFolderForMemory)
    {
        AsposeWordConverter.Convert(logger, task.Input.InputFile, task.Output.OutputPdfFile, overwrite, pdfFormat, pdfVersion,
            pdfExportOptimize, useMemoryOptimization, tempFolderForMemory);
    }
}
