/*
 * Forwards a document conversion to AsposeWordConverter.Convert. Unlike the other thin adapters,
 * it passes the memory-optimization flag and the temp folder through. The Converter base decides
 * which overload runs: the seven-argument one is chosen when the flag is set or the folder is
 * non-empty.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Module.Types;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;
using System;

namespace Briraria.Platform.Converter.Module.Converters
{
    public class ConvertAsposeWord : Converter
    {
        /// <summary>
        /// Uses the protected base constructor, which stores both memory options for DoConvert.
        /// </summary>
        public ConvertAsposeWord(string input, string output, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize, bool useMemoryOptimization, string tempFolderForMemory)
            : base(input, output, TaskFactoryTypes.ManyProcesses, pdfFormat, pdfVersion, pdfExportOptimize, useMemoryOptimization, tempFolderForMemory)
        {
        }

        protected override void InternalConvert(ILogger logger, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        {
            // This is the plain path, so memory optimization is passed as off and no temp folder
            // is given.
            AsposeWordConverter.Convert(logger, Info.inputFile, Info.outputFile, overwrite, pdfFormat, pdfVersion, pdfExportOptimize, false, null);
        }

        protected override void InternalConvert(ILogger logger, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize,
            bool useMemoryOptimization, string tempFolderForMemory)
        {
            AsposeWordConverter.Convert(logger, Info.inputFile, Info.outputFile, overwrite, pdfFormat, pdfVersion, pdfExportOptimize,
                useMemoryOptimization, tempFolderForMemory);
        }
    }
}
