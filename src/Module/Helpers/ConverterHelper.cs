/*
 * Chooses the IConverter that turns an input file into a PDF output, using the input file's
 * extension and the current Settings. The Settings values are read once per call and handed to the
 * chosen converter's constructor. Word and Excel inputs are also checked by MyOfficeDetectHelper,
 * so MyOffice files can be refused or sent to MyOfficeConverter, while other files go to the
 * Aspose-based converters. Task files get a ConvertTask that receives this method as a delegate,
 * which lets it call back into the same selection. A null result means no converter applies, and
 * the TaskContainer overload only extracts the two paths.
 */
using Briraria.Platform.Converter.Module.Converters;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Module.Helpers
{
    public static class ConverterHelper
    {
        /// <summary>
        /// Получить обработчик задачи по входному и выходному файлу
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static IConverter GetConverter(string input, string output, ILogger logger)
        {
            PdfFormat pdfFormat = Settings.Current.PdfFormat;
            PdfFormat pdfTaskFormat = Settings.Current.PdfTaskFormat;
            PdfVersion pdfVersion = Settings.Current.PdfVersion;
            int pdfExportOptimiz = Settings.Current.PdfExportOptimize;
            bool useMemoryOptimiz = Settings.Current.UseMemoryOptimization;
            string tempFolderForMem = Settings.Current.TempFolderForMemory;

            bool useDocAPI_Word = Settings.Current.UseDocAPIForMyOfficeWord;
            bool useDocAPI_Excel = Settings.Current.UseDocAPIForMyOfficeExcel;
            bool convertMyOfficeWord = Settings.Current.ConvertMyOfficeWord;
            bool convertMyOfficeExcel = Settings.Current.ConvertMyOfficeExcel;


            // The detector is built from the input path on every call, before the extension is
            // known to be Word or Excel.
            MyOfficeDetectHelper detectHelper = new MyOfficeDetectHelper(input);

            // GetExtension keeps the leading dot, so "Report.DOCX" becomes ".docx". Matching is
            // case-insensitive only if the configured lists hold lowercase entries.
            string inputExt = Path.GetExtension(input).ToLower();
            // Branch order matters: an extension that appears in several lists goes to the first
            // branch that lists it.
            if (Settings.Current.WordExt.Contains(inputExt))
            {
                // When MyOffice Word conversion is switched off, a detected MyOffice Word file
                // gets no converter at all.
                if (!convertMyOfficeWord)
                {
                    if (detectHelper.TypeFileMyOffice == TypeFileMyOffice.MyOfficeWord) return null;
                }

                if (useDocAPI_Word && detectHelper.TypeFileMyOffice == TypeFileMyOffice.MyOfficeWord)
                {
                    // If MyOfficeConverter cannot be constructed, the method returns null instead
                    // of falling back to ConvertAsposeWord.
                    try
                    {
                        return new MyOfficeConverter(input, output, pdfFormat, pdfVersion, pdfExportOptimiz);
                    }
                    catch
                    {
                        return null;
                    }
                }

                // Of all the branches, only this one and the task branch pass the
                // memory-optimization settings.
                return new ConvertAsposeWord(input, output, pdfFormat, pdfVersion, pdfExportOptimiz, useMemoryOptimiz, tempFolderForMem);
            }
            else if (Settings.Current.ExcelExt.Contains(inputExt))
            {
                // The Excel branch mirrors the Word rules, using the Excel switches and the
                // MyOfficeExcel detection result.
                if (!convertMyOfficeExcel)
                {
                    if (detectHelper.TypeFileMyOffice == TypeFileMyOffice.MyOfficeExcel) return null;
                }
                if (useDocAPI_Excel && detectHelper.TypeFileMyOffice == TypeFileMyOffice.MyOfficeExcel)
                {
                    try
                    {
                        return new MyOfficeConverter(input, output, pdfFormat, pdfVersion, pdfExportOptimiz);
                    }
                    catch
                    {
                        return null;
                    }
                }
                return new ConvertAsposeExcel(input, output, pdfFormat, pdfVersion, pdfExportOptimiz);
            }
            else if (Settings.Current.PowerPointExt.Contains(inputExt))
            {
                return new ConvertAsposePowerPoint(input, output, pdfFormat, pdfVersion, pdfExportOptimiz);
            }
            else if (Settings.Current.ImageExt.Contains(inputExt))
            {
                return new ConvertAsposeImage(input, output, pdfFormat, pdfVersion, pdfExportOptimiz);
            }
            else if (Settings.Current.HtmlExt.Contains(inputExt))
            {
                return new ConvertAsposeHtml(input, output, pdfFormat, pdfVersion, pdfExportOptimiz);
            }
            else if (Settings.Current.TextExt.Contains(inputExt))
            {
                return new ConvertAsposeText(input, output, pdfFormat, pdfVersion, pdfExportOptimiz);
            }
            else if (Settings.Current.TaskExt.Contains(inputExt))
            {
                // Tasks use PdfTaskFormat instead of PdfFormat. The method group passed last is
                // the string overload of GetConverter.
                return new ConvertTask(input, output, pdfTaskFormat, pdfVersion, pdfExportOptimiz, logger, useMemoryOptimiz, tempFolderForMem, GetConverter);
            }
            // An unrecognised extension yields null, so callers must handle a missing converter.
            return null;
        }

        /// <summary>
        /// Получить обработчик задачи по входному и выходному файлу
        /// </summary>
        /// <param name="taskContainer"></param>
        /// <returns></returns>
        public static IConverter GetConverter(TaskContainer taskContainer, ILogger logger)
        {
            // Only the input file and the output PDF path are taken from the container; the rest
            // of it does not affect the choice.
            var input = taskContainer.Input.InputFile;
            var output = taskContainer.Output.OutputPdfFile;
            return GetConverter(input, output, logger);
        }


    }
}
