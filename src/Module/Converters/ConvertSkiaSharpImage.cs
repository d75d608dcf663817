/*
 * Wraps SkiaSharpImageConverter as a queueable converter that takes its source and target paths
 * from Info and always runs on the ManyProcesses factory, passing the overwrite flag and PDF
 * options straight through.
 */
using System;
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Module.Types;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.Logging;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Module.Converters
{
    public class ConvertSkiaSharpImage : Converter
    {
        public ConvertSkiaSharpImage(string input, string output, 
            PdfFormat pdfFormat, 
            PdfVersion pdfVersion,
            int pdfExportOptimize
            ) :
            base(input, output, TaskFactoryTypes.ManyProcesses, pdfFormat, pdfVersion, pdfExportOptimize)
        { }

        
        protected override void InternalConvert(ILogger logger, bool overwrite,
            PdfFormat pdfFormat,
            PdfVersion pdfVersion,
            int pdfExportOptimize)
        {
            SkiaSharpImageConverter.Convert(logger, Info.inputFile, Info.outputFile, overwrite, pdfFormat, pdfVersion, pdfExportOptimize);
        }

        /// <summary>
        /// The memory-optimization options are not used by this converter; this overload forwards
        /// the remaining arguments to the overload above.
        /// </summary>
        protected override void InternalConvert(ILogger logger, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize,
            bool useMemoryOptimization, string tempFolderForMemory)
        {
            InternalConvert(logger, overwrite, pdfFormat, pdfVersion, pdfExportOptimize);
        }
    }
}
