/*
 * Runs a daemon loop that asks the shared FilesDictionary to clear its entries marked for removal.
 * The loop only does this once the converter work directory is configured, and it pauses between
 * passes through WaitAsync until it is cancelled.
 */
using System;
using System.Threading.Tasks;

using Briraria.Platform.Converter.Module.FileWatcher;
using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Daemon.Types;

using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Daemons.Module
{
    public class ClearMarkedForRemove : BaseDaemon
    {
        protected override async Task WorkProcessAsync()
        {
            using var context = LoggerContextHelper.GetLogContext(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), GetType().ToString());

            this.CurrentInstance.CurrentErrorMessage = null;
            // The delay is set before the loop, so every pass uses the one-second setting.
            this.Delay.Seconds = 1;

            this.MarkInfoMessage(Briraria.Platform.Converter.Module.Localization.ConverterModuleLocalization.MarkedFilesStart);

            // Repeat counts only the waits for a missing work directory and is never reset.
            for (int repeat = 0; ; )
            {
                this.CheckCancel();

                if (string.IsNullOrEmpty(Briraria.Platform.Converter.Module.Settings.Current.WorkDir))
                {
                    // At five seconds per wait, errors are logged only on attempts 12 to 15,
                    // roughly one minute in. That gives four entries, then the loop goes silent so
                    // the log is not flooded.
                    if (repeat >= 12 && repeat <= 15)
                        Logger.LogError("Конвертер. ClearMarkedForRemove. ФЗ удаления обработанных файлов. Не настроена рабочая директория конвертера");

                    repeat++;
                    // The cancellation token ends this wait early, and cancellation surfaces as an
                    // exception that leaves the loop.
                    await Task.Delay(5000, this.CancellationToken.Token);
                    continue;
                }

                // This runs only after WorkDir is known to be set.
                FilesDictionary.Current.ClearMarkedForRemove();

                await this.WaitAsync();
            }
        }
    }
}
