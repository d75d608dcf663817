/*
 * Deletes leftover .tmp files under the converter output directory, but only at night. Each pass
 * checks the local time and skips work between 06:00 and 23:59. It then waits while WorkDir is
 * unset, and otherwise removes every .tmp file it finds, one at a time, before pausing through
 * WaitAsync.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Daemon.Types;

using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Daemons.Module
{
    public class ClearTmpFiles : BaseDaemon
    {
        protected override async Task WorkProcessAsync()
        {
            using var context = LoggerContextHelper.GetLogContext(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), GetType().ToString());

            this.CurrentInstance.CurrentErrorMessage = null;

            this.MarkInfoMessage(Briraria.Platform.Converter.Module.Localization.ConverterModuleLocalization.TemplateFilesStart);
            this.Delay.Hours = 5;

            for (int repeat = 0; ; )
            {
                this.MarkInfoMessage(Briraria.Platform.Converter.Module.Localization.ConverterModuleLocalization.TemplateFilesStartCycle);
                this.CheckCancel();

                // The window is 06:00 to 23:59, and cleanup happens only outside it. For example,
                // a pass at 14:00 just waits, while a pass at 02:30 or 23:59:30 goes on to clean.
                var cleaningMask = new TimeSpan(23, 59, 0);
                var startMask = new TimeSpan(06, 00, 0);
                var now = DateTime.Now.TimeOfDay;

                if (now < cleaningMask && now >= startMask)
                {
                    await this.WaitAsync();
                    continue;
                }

                if (string.IsNullOrEmpty(Briraria.Platform.Converter.Module.Settings.Current.WorkDir))
                {
                    // With one-minute waits, only the second to fourth attempts log an error,
                    // three entries in all.
                    if (repeat >= 1 && repeat <= 3)
                        Logger.LogError("Конвертер. ClearTmpFiles. ФЗ удаления временных файлов. Не настроена рабочая директория конвертера");

                    repeat++;
                    await Task.Delay(60000, this.CancellationToken.Token);
                    continue;
                }

                Logger.LogInformation("ClearTmpFiles. Начало выполнения цикла очистки каталогов от временных файлов директории: {path}", Briraria.Platform.Converter.Module.Settings.Current.WorkDir);

                // The search covers OutputDir and all its subfolders, and the query is lazy.
                var files = Directory.EnumerateFiles(Briraria.Platform.Converter.Module.Settings.Current.OutputDir, "*.tmp", SearchOption.AllDirectories);

                // Count() walks the directory once, and the foreach below walks it again, so the
                // two results can differ if files change in between.
                Logger.LogInformation("ClearTmpFiles. Найдено временных файлов: {filesCount}", files.Count());

                foreach (var file in files)
                {
                    try
                    {
                        Logger.LogInformation("ClearTmpFiles. Удаление временного файла: {fileDeleting}", file);

                        // The existence check skips files already gone, and the empty catch lets a
                        // locked or protected file be skipped without stopping the rest.
                        if (File.Exists(file))
                            File.Delete(file);
                    }
                    catch
                    {
                        // ignored
                    }
                }

                this.MarkInfoMessage(Briraria.Platform.Converter.Module.Localization.ConverterModuleLocalization.TemplateFilesFinished);

                Logger.LogInformation("ClearTmpFiles. Завершение выполнения цикла очистки каталогов от временных файлов");

                await this.WaitAsync();
            }
        }
    }
}
