/*
 * Forwards an HTML conversion to AsposeHtmlConverter.ConvertByWord, using the paths held in Info;
 * the Converter base handles the timeout, the exceptions and the result flags.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Module.Types;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Module.Converters;

public class ConvertAsposeHtml : Converter
{
    /// <summary>
    /// Registers the converter as ManyProcesses, which callers read back through FactoryType.
    /// </summary>
    public ConvertAsposeHtml(string input, string output, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        : base(input, output, TaskFactoryTypes.ManyProcesses, pdfFormat, pdfVersion, pdfExportOptimize)
    {
    }

    protected override void InternalConvert(ILogger logger, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        AsposeHtmlConverter.ConvertByWord(logger, Info.inputFile, Info.outputFile, overwrite, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    /// <summary>
    /// The memory options are discarded. The constructor never stores them, so the base chooses the
    /// five-argument overload in practice.
    /// </summary>
    protected override void InternalConvert(ILogger logger, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize,
        bool useMemoryOptimization, string tempFolderForMemory)
    {
        InternalConvert(logger, overwrite, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
