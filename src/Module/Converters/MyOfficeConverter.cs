/*
 * Converts a single MyOffice file by handing Info's input and output paths and the overwrite flag
 * to the IMyOfficeConverter service. It runs on the ManyProcesses factory and ignores the PDF
 * options.
 */
using System;
using Briraria.Platform.Converter.MyOffice.Module.Interfaces;
using Briraria.Platform.Converter.Module.Types;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Module.Converters
{
    /// <summary>
    /// Конвертация файлов МойОфис
    /// </summary>
    public class MyOfficeConverter : Converter
    {
        public MyOfficeConverter(string input, string output,
            PdfFormat pdfFormat, 
            PdfVersion pdfVersion,
            int pdfExportOptimize) :
            base(input, output, TaskFactoryTypes.ManyProcesses, pdfFormat, pdfVersion, pdfExportOptimize)
        { }
        
        protected override void InternalConvert(ILogger logger, bool overwrite,
            PdfFormat pdfFormat,
            PdfVersion pdfVersion,
            int pdfExportOptimize)
        {
            // GetService returns null when no IMyOfficeConverter is registered, and in that case
            // this call throws NullReferenceException.
            Settings.Current.ServiceProvider.GetService<IMyOfficeConverter>().Convert(Info.inputFile, Info.outputFile, overwrite);
        }

        protected override void InternalConvert(ILogger logger, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize,
            bool useMemoryOptimization, string tempFolderForMemory)
        {
            // The memory-optimization options are dropped, so both overloads end in the same
            // service call.
            InternalConvert(logger, overwrite, pdfFormat, pdfVersion, pdfExportOptimize);
        }
    }
}
