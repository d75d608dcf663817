/*
 * Passes a deserialized task to the IMyOfficeTaskConverter registered in the given service
 * provider, throwing when none is registered; pdfFormat and pdfVersion are accepted but not
 * forwarded.
 */
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.MyOffice.Module.Interfaces;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.DependencyInjection;
using System;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Module.Converters
{
    public class ConvertTaskMyOffice
    {
        public static void Convert(ILogger logger, IServiceProvider serviceProvider, TaskContainer task, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion)
        {
            // GetService returns null when the interface isn't registered, which leads to the
            // exception branch.
            var myOfficeConverter = serviceProvider.GetService<IMyOfficeTaskConverter>();
            if (myOfficeConverter != null)
            {
                myOfficeConverter.Convert(logger, task, overwrite, "", "");
            }
            else
            {
                throw new Exception("Обработка задачи невозможна. Не установлен модуль работы с 'МойОфис'");
            }
        }
    }
}
