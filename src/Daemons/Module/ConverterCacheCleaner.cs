/*
 * Triggers a background cleanup of the converter's output cache and two log folders.
 * WorkProcessAsync loops until it is cancelled, waits while WorkDir is unset, then hands the work
 * to the nested ConvertCacheCleaner singleton, which runs DoStep on the thread pool. DoStep trims
 * OutputDir by last-access time once it passes 90% of the configured cap, down to 60%. It then
 * deletes top-level log files older than KeepLogDays. A busy flag makes a request return without
 * work while a run is in progress.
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
    public class ConverterCacheCleaner : BaseDaemon
    {
        /// <summary>
        /// Process-wide singleton that performs the deletes apart from the daemon loop.
        /// </summary>
        public class ConvertCacheCleaner
        {
            private static readonly object _syncRoot = new object();
            private static ILogger _logger;
            private static ConvertCacheCleaner instance = null;
            /// <summary>
            /// Set for the length of a DoStep run so a second request returns at once.
            /// </summary>
            private bool busy = false;
            /// <summary>
            /// Cleanup starts above maxPercent of the cap and stops once below minPercent.
            /// </summary>
            private float maxPercent = 0.90f;
            private float minPercent = 0.60f;

            private ConvertCacheCleaner() { }

            public static ConvertCacheCleaner Instance
            {
                get
                {
                    // Double-checked locking creates the instance only once, even when it is first
                    // reached from several threads.
                    if (instance == null)
                    {
                        lock (_syncRoot)
                        {
                            if (instance == null)
                            {
                                instance = new ConvertCacheCleaner();
                            }
                        }
                    }
                    return instance;
                }
            }

            public void RequestForDelete(ILogger logger)
            {
                // Fire-and-forget: the caller returns before any deleting happens, and DoStep's
                // own catch is what logs failures.
                Task.Run(() => DoStep(logger));
            }

            void DoStep(ILogger logger)
            {
                if (busy)
                    return;

                busy = true;

                try
                {
                    logger.LogInformation("ConverterCacheCleaner. DoStep(). Запуск очистки папки output конвертера");

                    var outputDir = Briraria.Platform.Converter.Module.Settings.Current.OutputDir;
                    var maxSize = Briraria.Platform.Converter.Module.Settings.Current.MaxCacheSize;
                    // Settings give the cap in gibibytes. For example, 10 becomes 10 × 1024³ =
                    // 10,737,418,240 bytes.
                    maxSize = maxSize * 1024 * 1024 * 1024;

                    // One retention period applies to both log folders.
                    var maxDays = Briraria.Platform.Converter.Module.Settings.Current.KeepLogDays;

                    Delete(outputDir, maxSize, logger);

                    logger.LogInformation("ConverterCacheCleaner. DoStep(). Завершение очистки папки output конвертера, путь директории: {outputDir}", outputDir);

                    outputDir = Briraria.Platform.Converter.Module.Settings.Current.LogDir;

                    DeleteLogs(outputDir, maxDays, logger);

                    logger.LogInformation("ConverterCacheCleaner. DoStep(). Завершение очистки папки логов конвертера, путь директории: {outputDir}", outputDir);

                    outputDir = Briraria.Platform.Converter.Module.Settings.Current.LogLoadDir;

                    DeleteLogs(outputDir, maxDays, logger);

                    logger.LogInformation("ConverterCacheCleaner. DoStep(). Завершение очистки папки логов конвертера, путь директории: {outputDir}", outputDir);

                }
                catch (Exception e)
                {
                    // Any failure stops the remaining steps, so the log folders are skipped if the
                    // output cleanup throws.
                    logger.LogError(e, "ConverterCacheCleaner. DoStep(). При выполнении фонового задания чистки папки output конвертера возникла ошибка, путь директории: {outputDir}", Briraria.Platform.Converter.Module.Settings.Current.OutputDir);
                }

                // This runs after the catch, so busy is cleared whether the run succeeded or
                // failed.
                busy = false;
            }

            void Delete(string outputDir, long maxSize, ILogger logger)
            {
                if (!Directory.Exists(outputDir))
                    return;

                var directory = new DirectoryInfo(outputDir);
                var directoryFiles = directory.EnumerateFiles("*.*", SearchOption.AllDirectories).ToList();
                long folderSize = directoryFiles.Sum(f => f.Length);

                // With a 10 GiB cap, nothing happens at or below 9 GiB; above that, deleting
                // continues until the total drops below 6 GiB.
                if (folderSize <= maxPercent * maxSize)
                    return;

                // Sorting ascending by LastAccessTime means the least recently accessed files go
                // first.
                directoryFiles.Sort(delegate (FileInfo f1, FileInfo f2) { return f1.LastAccessTime.CompareTo(f2.LastAccessTime); });

                int i = 0;

                // The loop ends when the running total falls below the lower threshold or when the
                // list runs out.
                for (float minSize = minPercent * maxSize; folderSize >= minSize && i < directoryFiles.Count; i++)
                {
                    try
                    {
                        // The size is subtracted after the delete, so a file that fails to delete
                        // is not counted as freed.
                        var length = directoryFiles[i].Length;
                        directoryFiles[i].Delete();
                        folderSize = folderSize - length;
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "ConverterCacheCleaner. Delete(). Не удалось удалить файл {file}", directoryFiles[i]);
                    }
                }
            }

            void DeleteLogs(string logDir, long maxDays, ILogger logger)
            {
                if (!Directory.Exists(logDir))
                    return;

                // Only the top level is scanned. The load subfolder is handled by its own call.
                foreach (var file in Directory.EnumerateFiles(logDir))
                {
                    var fi = new FileInfo(file);

                    // With maxDays = 7, a file is deleted if it was last accessed more than seven
                    // days before now.
                    if (fi.LastAccessTime < DateTime.Now.AddDays(-maxDays))
                    {
                        try
                        {
                            fi.Delete();
                        }
                        catch (Exception e)
                        {
                            logger.LogError(e, "ConverterCacheCleaner. DeleteLogs(). Не удалось удалить файл {file}", file);
                        }
                    }
                }
            }
        }

        protected override async Task WorkProcessAsync()
        {
            using var context = LoggerContextHelper.GetLogContext(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), GetType().ToString());

            this.CurrentInstance.CurrentErrorMessage = null;
            this.MarkInfoMessage(Briraria.Platform.Converter.Module.Localization.ConverterModuleLocalization.CacheCleanerStart);

            // A six-hour pause is used between cleanup requests.
            this.Delay.Hours = 6;

            for (int repeat = 0; ; )
            {
                this.MarkInfoMessage(Briraria.Platform.Converter.Module.Localization.ConverterModuleLocalization.CacheCleanerStartCycle);
                this.CheckCancel();

                if (string.IsNullOrEmpty(Briraria.Platform.Converter.Module.Settings.Current.WorkDir))
                {
                    // At one second per wait, errors are logged only on attempts 12 to 15.
                    if (repeat >= 12 && repeat <= 15)
                        Logger.LogError("Конвертер. ConverterCacheCleaner. ФЗ очистки кэша. Не настроена рабочая директория конвертера");

                    repeat++;
                    await Task.Delay(1000, this.CancellationToken.Token);
                    continue;
                }

                // This returns immediately, so the finished message below is recorded before the
                // cleanup has actually run.
                ConvertCacheCleaner.Instance.RequestForDelete(Logger);

                this.MarkInfoMessage(Briraria.Platform.Converter.Module.Localization.ConverterModuleLocalization.CacheCleanerFinished);

                await this.WaitAsync();
            }
        }
    }
}
