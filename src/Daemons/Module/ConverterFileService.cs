/*
 * Runs a background loop that reloads settings, scans the input directory tree and hands each new,
 * unlocked file to the shared conversion queue, keeping an HTML status file next to the expected
 * output. WorkProcessAsync sets up the log, the hyphenation dictionary, font sources and licenses
 * once. It then starts WritePulse as a separate task and repeats InitSettingsAsync,
 * SafeAddFilesForConvert and WaitAsync until an exception ends the loop. The queue calls back
 * StartConvert and FinishConvert, which swap the status file and schedule deletion of the input.
 * FilesDictionary is the shared record of input paths already accepted, so later scans skip them.
 */
using Aspose.Words.Fonts;
using Briraria.Platform.Contracts.Events.Event;
using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Localization;
using Briraria.Platform.Converter.Module;
using Briraria.Platform.Converter.Module.ConverterManager;
using Briraria.Platform.Converter.Module.Converters;
using Briraria.Platform.Converter.Module.FileWatcher;
using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Converter.Module.Localization;
using Briraria.Platform.Converter.Module.Logging;
using Briraria.Platform.Daemon.Types;
using Briraria.Platform.Host.Module;
using Briraria.Platform.Logging.Extensions;
using Briraria.Platform.ThirdParty.AsposeLicense;
using Microsoft.Extensions.Logging;
using System.Collections;
using System.Text;

namespace Briraria.Platform.Converter.Daemons.Module;

using Settings = Briraria.Platform.Converter.Module.Settings;

/// <summary>
/// ФЗ конвертации
/// </summary>
public class ConverterFileService : BaseDaemon
{
    /// <summary>
    /// Copied from the settings only when the helper reports a reload or the field is still empty,
    /// so between reloads the previous values stay in use.
    /// </summary>
    private string _inputDir;
    private string _outputDir;
    protected DaemonMetric Metric;
    protected long UserId;
    /// <summary>
    /// Current load log file; null until the first write, and replaced when the file is gone or has
    /// grown past the size limit.
    /// </summary>
    private string _lastLoadLogPath;

    /// <summary>
    /// Загрузка настроек
    /// </summary>
    private async Task InitSettingsAsync()
    {
        // Retries once per second until a pass succeeds; the 61st consecutive failure logs the
        // error and throws, so a setup failure surfaces after roughly a minute.
        var loading = false;
        var attempt = 0;
        while (!loading)
        {
            try
            {
                var helper = new ConverterAppSettingsHelper();
                // On the first call both directories are null, so this branch always runs then,
                // even when the helper reports no reload.
                if (await helper.ReconfigConverterParams(Logger, CurrentInstance.VirtHost.Id.ToString(), CurrentInstance.VirtHost.Id.ToString(),
                        CurrentInstance.VirtualInstance.Name, CurrentInstance.VirtHost.Name, UserId) || string.IsNullOrEmpty(_inputDir) ||
                    string.IsNullOrEmpty(_outputDir))
                {
                    //конфиг был перезагружен. 
                    _inputDir = Settings.Current.InputDir;
                    _outputDir = Settings.Current.OutputDir;

                    if (Settings.Current.UseTempFolderForMemory)
                    {
                        Settings.Current.TempFolderForMemory = Settings.Current.TempDir;
                    }
                    else
                    {
                        Settings.Current.TempFolderForMemory = null;
                    }

                    // The current queue is disposed on every reload, including the first, so no
                    // queue keeps running after a settings change.
                    ConverterQueue.Current?.Dispose();
                }

                loading = true;
            }
            catch (Exception ex)
            {
                attempt++;
                if (attempt > 60)
                {
                    Logger.LogError(ex, "Конвертер. ConverterFileService. Ошибка конфигурирования или получения настроек для ФЗ Конвертации");
                    StartupLogger.Logger.LogError(ex, "Конвертер. ConverterFileService. Ошибка конфигурирования или получения настроек для ФЗ Конвертации");
                    throw new Exception($"Ошибка конфигурирования настроек: {ex}");
                }

                // Waits on the daemon's token, so a cancellation ends the retry loop with an
                // exception instead of another attempt.
                await Task.Delay(1000, CancellationToken.Token);
            }
        }
    }

    protected override async Task WorkProcessAsync()
    {
        // Each run gets a log context with two fresh GUIDs, so its entries can be told apart from
        // those of earlier runs.
        using var ctx = LoggerContextHelper.GetLogContext(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), GetType().ToString());
        Logger.LogInformation("Конвертер. ConverterFileService. Task WorkProcessAsync(). Запуск фоновой задачи Конвертации");
        // The user id must be known before InitSettingsAsync, because it is passed to
        // ReconfigConverterParams.
        UserId = await CurrentInstance.VirtHost.GetCurrentUserId();

        CurrentInstance.CurrentErrorMessage = null;

        await InitSettingsAsync();

        //Инициализируем файл логирования
        LogManager.Current.Init(Settings.Current.LogDir, Settings.Current.LogSize);
        LogManager.Current.WriteToLog((int)EventType.Information,
            ConverterModuleLocalization.Initilizations + ". Потоков=" + Settings.Current.CountProcesses);


        try
        {
            // The queue logger is static and set only once, so a later run keeps the first logger
            // assigned.
            if (ConverterQueue.Logger == null)
            {
                ConverterQueue.Logger = Logger;
            }

            LogManager.Current.WriteToLog((int)EventType.Information, "Загрузка словаря", "");
            HyphenationHelper.LoadHyphenationDictionary();

            // The fonts folder is added after the default sources, and the second argument makes
            // it scan subfolders too; the ArrayList is cast back to FontSourceBase[] because
            // SetFontsSources takes an array.
            var fontSources = new ArrayList(FontSettings.DefaultInstance.GetFontsSources());
            var fontFolder = new FolderFontSource(Settings.Current.FontsDir, true, 0);
            fontSources.Add(fontFolder);
            var fontSourceArray = (FontSourceBase[])fontSources.ToArray(typeof(FontSourceBase));
            FontSettings.DefaultInstance.SetFontsSources(fontSourceArray);

            //SetAsposeLicense init
            SetAsposeLicense.CellsLicense();
            SetAsposeLicense.HtmlLicense();
            SetAsposeLicense.ImagingLicense();
            SetAsposeLicense.SlidesLicense();
            SetAsposeLicense.WordsLicense();

            Delay.Seconds = 5;

            // The pulse task is not awaited, so any exception it throws is not seen here; it stops
            // through the same cancellation token.
            _ = Task.Run(async () =>
            {
                await WritePulse(CancellationToken.Token);
            }, CancellationToken.Token);

            // This loop has no exit condition: only an exception from CheckCancel, a cancelled
            // delay or a failing call ends it, and the catch and finally blocks then run.
            while (true)
            {
                CheckCancel();

                // Reloading on every pass lets changed settings take effect between scans without
                // restarting the daemon.
                await InitSettingsAsync();

                MarkInfoMessage(ConverterModuleLocalization.WaitingFiles);
                await SafeAddFilesForConvert();

                await WaitAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Ошибка выполнения ФЗ Конвертации");
            LogManager.Current.WriteToLog((int)EventType.Information, "Ошибка выполнения ФЗ: " + ex);
        }
        finally
        {
            // Cleanup order matters: the dictionary is unloaded and the queue disposed while the
            // log is still open, and the log is closed last so the stop message is written.
            LogManager.Current.WriteToLog((int)EventType.Information, ConverterModuleLocalization.BeginStopBackTask, "");
            HyphenationHelper.UnLoadHyphenationDictionary();
            ConverterQueue.Current?.Dispose();
            LogManager.Current.WriteToLog((int)EventType.Information, ConverterModuleLocalization.StoppingBackTask, "");
            LogManager.Current.Close();
        }
    }

    /// <summary>
    /// Обновления времени операций и записи размера и очереди в дебаг лог
    /// </summary>
    private async Task WritePulse(CancellationToken cancellationToken)
    {
        // Each cycle tries up to 30 times, one second apart, to rewrite pulse.txt and stops at the
        // first success, skipping that second's delay. It then appends a load line if work is
        // pending and waits five seconds.
        do
        {
            //pulse
            for (var i = 1; i <= 30; i++)
            {
                CheckCancel();
                try
                {
                    // Create truncates the file, so no tail of a longer earlier text remains.
                    await using var file = new FileStream(Path.Combine(Settings.Current.OutputDir, "pulse.txt"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    await using var sw = new StreamWriter(file);
                    var date = DateTime.Now;
                    // Both raw ticks and a readable date are written.
                    sw.WriteLine($"date_ticks({date.Ticks})");
                    sw.WriteLine($"date({date})");
                    sw.WriteLine($"file_size({FilesDictionary.Current.GetCurrentSize()})");
                    sw.WriteLine($"file_queue({FilesDictionary.Current.GetCurrentQueue()})");
                    break;
                }
                catch (Exception e)
                {
                    // Only the thirtieth consecutive failure is logged; earlier failures are
                    // retried silently.
                    if (i == 30)
                    {
                        LogManager.Current.WriteToLog((int)EventType.Warning, ConverterModuleLocalization.PulseFileWriteError, e.ToString());
                        Logger.LogWarning(e, @"ConverterFileService. Task WorkProcessAsync(). При обновлении pulse.txt: {pulseFile}", PathHelper.GetLastDirectoryAndFile(Path.Combine(Settings.Current.OutputDir, "pulse.txt")));
                    }
                }

                await Task.Delay(1000, cancellationToken);
            }

            var threads = ConverterQueue.Current.GetQueueCurrent();
            var queue = FilesDictionary.Current.GetCurrentQueue();
            // A load line is written only while files are queued or threads are busy, so an idle
            // converter leaves the load log unchanged.
            if (queue > 0 || threads > 0)
            {
                var totalSize = FilesDictionary.Current.GetCurrentSize();
                var info = $"{DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:ffff")} Очередь={queue}; Размер={totalSize}; Потоков={threads}";
                WriteLoadLogFile(info);
            }

            // The delay throws when the token is cancelled, so the task usually ends here rather
            // than at the while check.
            await Task.Delay(5000, cancellationToken);
        } while (!cancellationToken.IsCancellationRequested);
    }


    /// <summary>
    /// Безопасное добавление файлов на конвертацию
    /// </summary>
    private async Task SafeAddFilesForConvert(object state = null)
    {
        // Scans, queues every file found, waits a second and scans again. It returns only when a
        // scan finds the input tree empty, so the main loop stays here until converted inputs have
        // been deleted.
        var exit = false;
        var tryCount = 0;
        do
        {
            CheckCancel();
            var wasError = false;
            try
            {
                var files = PrivateGetFiles();
                Logger.LogInformation("ConverterFileService. SafeAddFilesForConvert: {filesLength}", files.Length);
                foreach (var file in files)
                {
                    SafeAddForConvert(file);
                }

                // A successful pass resets the error count, so only consecutive failures count
                // toward the limit.
                tryCount = 0;
                await Task.Delay(1000, CancellationToken.Token);
                files = PrivateGetFiles();
                exit = files.Length == 0;
            }
            catch (Exception e)
            {
                LogManager.Current.WriteToLog((int)EventType.Error, ConverterModuleLocalization.FailedToGetListOfFiles, e.ToString());
                Logger.LogError(e, "ConverterFileService. SafeAddFilesForConvert. Ошибка при обработке входящих файлов: {directory}", _inputDir);
                wasError = true;
            }

            if (wasError)
            {
                // Example: failures on passes one to five bring tryCount to 5 and end the method;
                // a success on pass three would reset it and need five more failures.
                if (++tryCount >= 5)
                {
                    break;
                }

                await Task.Delay(1000, CancellationToken.Token);
            }
        } while (!exit);
    }

    /// <summary>
    /// Добавление файла на конвертацию
    /// </summary>
    private bool SafeAddForConvert(string inputPath)
    {
        // This message is written on every scan while the file is not yet in the dictionary, so a
        // locked file is reported again each time.
        if (!FilesDictionary.Current.FileIsContanedInDict(inputPath))
        {
            LogManager.Current.WriteToLog((int)EventType.Information, "Появился новый файл в каталоге input: {0}", PathHelper.GetLastDirectoryAndFile(inputPath));
        }
        // The dictionary is checked before the lock probe to avoid opening files already taken;
        // Add must also succeed before the file is queued.
        if (!FilesDictionary.Current.FileIsContanedInDict(inputPath) && !IsFileLocked(new FileInfo(inputPath)) &&
            FilesDictionary.Current.Add(inputPath))
        {
            AddForConvert(inputPath);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Добавление файла на конвертацию
    /// </summary>
    private void AddForConvert(string inputPath)
    {
        // Files whose names start with "~$" are skipped.
        if (Path.GetFileName(inputPath).StartsWith("~$"))
        {
            return;
        }

        if (!File.Exists(inputPath))
        {
            return;
        }

        //Если это хвост документа
        if (inputPath.StartsWith(Path.Combine(_inputDir, "Data")))
        {
            return;
        }

        // Handlers are attached only while the event has none, so repeated calls keep a single
        // subscription.
        if (ConverterQueue.Current.StartConvert == null)
        {
            ConverterQueue.Current.StartConvert += StartConvert;
        }

        if (ConverterQueue.Current.FinishConvert == null)
        {
            ConverterQueue.Current.FinishConvert += FinishConvert;
        }

        var outputPath = GetOutputPath(_outputDir, inputPath);
        var priority = PathHelper.GetFilePriority(_inputDir, inputPath);
        // Only inputs not already in the queue at this priority are sent.
        if (!ConverterQueue.Current.ContainsInput(inputPath, priority)) //ни разу не отправленные файлы
        {
            // A false result means no converter accepts the file: a status page with suffix 415 is
            // written and the input is deleted so it is not found again.
            if (ConverterQueue.Current.AddForConvert(inputPath, outputPath, priority))
            {
                LogManager.Current.WriteToLog((int)EventType.Information, ConverterModuleLocalization.FileAddedToQueue,
                    PathHelper.GetLastDirectoryAndFile(inputPath),
                    PathHelper.GetExtension(outputPath));
            }
            else
            {
                LogManager.Current.WriteToLog((int)EventType.Information,
                    ConverterModuleLocalization.FileCannotBeConverted + GlobalLocalizedParams.Template0 +
                    ConverterModuleLocalization.NoCorrespondingConverter, PathHelper.GetLastDirectoryAndFile(inputPath));
                CreateHtml(outputPath, ConverterModuleLocalization.FileCannotBeConverted, 415);
                DeleteFile(inputPath);
            }
        }
    }
    
    /// <summary>
    /// Начало конвертации
    /// </summary>
    private void StartConvert(object o, ConvertEventArg e)
    {
        var type = "Convert";
        // A .tsk input is only logged as Task instead of Convert; the conversion path is the same.
        if (PathHelper.GetExtension(e.info.inputFile) == ".tsk")
        {
            type = "Task";
        }

        LogManager.Current.WriteToLog((int)EventType.Information,
            $"{ConverterModuleLocalization.BeginConverting}{GlobalLocalizedParams.Template0dir1}; " +
            $"Размер={e.info.sizeFile}; Тип={type}", PathHelper.GetLastDirectoryAndFile(e.info.inputFile),
            PathHelper.GetExtension(e.info.outputFile));

        // This suffix-102 page is the one FinishConvert later looks for and deletes, so both must
        // use the same code.
        CreateHtml(e.info.outputFile, ConverterModuleLocalization.BeginConverting, 102);
    }

    /// <summary>
    /// Конец конвертации
    /// </summary>
    private void FinishConvert(object o, ConvertEventArg e)
    {
        // The input is deleted five seconds later by a one-shot timer that disposes itself in its
        // handler, not at once on the callback thread.
        FilesDictionary.Current.AddToRemove(e.info.inputFile);
        var timer = new System.Timers.Timer
        {
            AutoReset = false,
            Interval = 5000
        };
        timer.Elapsed += (_, _) => { timer.Dispose(); DeleteFile(e.info.inputFile); };
        timer.Start();

        // Example: output "out/a.docx.pdf" gives "out/a.docx__102.html", the page created in
        // StartConvert.
        var outputMsgPath = GetOutputMessagePath(e.info.outputFile, 102);
        if (File.Exists(outputMsgPath))
        {
            File.Delete(outputMsgPath);
            LogManager.Current.WriteToLog((int)EventType.Information, ConverterModuleLocalization.HtmlWasDeleted,
                PathHelper.GetLastDirectoryAndFile(outputMsgPath));
        }
        else
        {
            LogManager.Current.WriteToLog((int)EventType.Error, ConverterModuleLocalization.NoHtmlFileExist,
                PathHelper.GetLastDirectoryAndFile(outputMsgPath));
        }

        // On failure a new status page replaces the removed one: suffix 666 for an overload, 500
        // for any other error, e.g. "out/a.docx__500.html". On success no page is left.
        if (!e.info.success)
        {
            LogManager.Current.WriteToLog((int)EventType.Error,
                ConverterModuleLocalization.ConvertFailed + GlobalLocalizedParams.Template0dir1a2,
                PathHelper.GetLastDirectoryAndFile(e.info.inputFile),
                PathHelper.GetExtension(e.info.outputFile), e.info.message);

            switch (e.info.statusError)
            {
                case StatusError.Overload:
                    CreateHtml(e.info.outputFile, ConverterModuleLocalization.ConvertOverLoadFailed, 666);
                    break;
                default:
                    CreateHtml(e.info.outputFile, ConverterModuleLocalization.ConvertFailed, 500);
                    break;
            }

            return;
        }

        LogManager.Current.WriteToLog((int)EventType.Information,
            ConverterModuleLocalization.ConvertFinished + GlobalLocalizedParams.Template0dir1a2,
            PathHelper.GetLastDirectoryAndFile(e.info.inputFile),
            PathHelper.GetExtension(e.info.outputFile), e.info.message);
    }

    /// <summary>
    /// Сборка выходного пути
    /// </summary>
    /// <param name="outputDirectory">Выходная папка</param>
    /// <param name="inputFilepath">Входной файл</param>
    /// <returns>Выходной файл</returns>
    private string GetOutputPath(string outputDirectory, string inputFilepath)
    {
        // Example: "in/sub/Report.DOCX" becomes "out/Report.DOCX.pdf", while "in/job.tsk" becomes
        // "out/job.tsk". Subfolders are dropped and the extension is compared lowercased, so
        // ".TSK" also counts.
        var extension = Path.GetExtension(inputFilepath).ToLower();
        var filename = Path.GetFileName(inputFilepath);
        string[] exceptExts =
        {
            ".tsk"
        };
        // Keeping the original extension in the name gives "a.doc" and "a.docx" different outputs.
        return exceptExts.Contains(extension) ? Path.Combine(outputDirectory, filename) : Path.Combine(outputDirectory, filename + ".pdf");
    }

    /// <summary>
    /// Добавляем к имени файла расширение файла
    /// нужно из-за с одинаковыми наименованиями, но различиями в расширениях xml-docx, xls-xlsx, ppt-pptx
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="extensionFile"></param>
    /// <returns></returns>
    private string AppendExtensionFromFile(string filename, string extensionFile)
    {
        var extension = Path.GetExtension(extensionFile);
        return filename + extension;
    }

    private bool IsFileLocked(FileInfo file)
    {
        try
        {
            // An exclusive read open fails with IOException while another process holds the file.
            // A file removed after the scan also counts as locked, since FileNotFoundException
            // derives from IOException.
            using (File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.None)) { }
        }
        catch (IOException)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Все файлы в заданном каталоге
    /// </summary>
    /// <returns></returns>
    private string[] PrivateGetFiles()
    {
        // Any path with a Data segment at any depth is excluded, and both separators are checked
        // so the filter works with either path style.
        return Directory.EnumerateFiles(_inputDir, "*.*", SearchOption.AllDirectories)
            .Where(x => !x.Contains("\\Data\\") && !x.Contains("/Data/")).ToArray();
    }

    private bool CheckIODirectories()
    {
        if (!PathHelper.CheckDirectory(_inputDir, true) || !PathHelper.CheckDirectory(_outputDir, false))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Создание Html файла
    /// </summary>
    /// <param name="outputPath"></param>
    /// <param name="message"></param>
    /// <param name="error"></param>
    private void CreateHtml(string outputPath, string message, int error)
    {
        var outputMsgPath = GetOutputMessagePath(outputPath, error);
        // File.Delete does not throw for a missing file, so deleting before appending turns the
        // append into an overwrite.
        File.Delete(outputMsgPath);
        const string template = "<html><head><meta charset='utf-8'/></head><body>" +
                                "<div style='text-align: center;'>{0}</div>" +
                                "</body></html>";
        File.AppendAllText(outputMsgPath, string.Format(template, message));
        LogManager.Current.WriteToLog((int)EventType.Information, ConverterModuleLocalization.HtmlWasCreated,
            PathHelper.GetLastDirectoryAndFile(outputPath), PathHelper.GetLastDirectoryAndFile(outputMsgPath));
    }

    private string GetOutputMessagePath(string outputPath, int error)
    {
        // ChangeExtension with null strips only the last extension: "out/x.tsk" with 415 gives
        // "out/x__415.html".
        return string.Format("{0}__{1}.html", Path.ChangeExtension(outputPath, null), error);
    }

    /// <summary>
    /// Удаление файла
    /// </summary>
    /// <param name="file">Файл для удаления</param>
    private void DeleteFile(string file)
    {
        try
        {
            // File.Delete does not throw for a missing file, so the dictionary entries are still
            // cleared. If the delete throws, only the message is logged and the path stays in the
            // dictionary.
            File.Delete(file);
            LogManager.Current.WriteToLog((int)EventType.Information, ConverterModuleLocalization.FileDeleted,
                PathHelper.GetLastDirectoryAndFile(file));
            FilesDictionary.Current.AddToRemove(file);
            FilesDictionary.Current.Remove(file);
        }
        catch (Exception e)
        {
            LogManager.Current.WriteToLog((int)EventType.Error, e.Message, null);
        }
    }
    
    /// <summary>
    /// Запись в лог массива
    /// </summary>
    private void SetArray<T>(StreamWriter sw, IEnumerable<T> array, string name)
    {
        if (array.Count() > 0)
        {
            sw.Write(name);
        }

        foreach (var enumerable in array)
        {
            sw.Write("({0})", enumerable);
        }

        sw.WriteLine();
    }

    /// <summary>
    /// Создание файла с записями загруженных в конвертер файлов
    /// </summary>
    private void WriteLoadLogFile(string info)
    {
        try
        {
            // A new file starts when there is none yet, it has disappeared, or it exceeds LogSize
            // mebibytes; with LogSize 10 the limit is 10485760 bytes.
            if (string.IsNullOrEmpty(_lastLoadLogPath) || !File.Exists(_lastLoadLogPath) ||
                new FileInfo(_lastLoadLogPath).Length > 1048576L * Settings.Current.LogSize)
            {
                var logFolder = Settings.Current.LogLoadDir;
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                var loadLogFile = Path.Combine(logFolder, "load{0}.txt");
                // The name has minute precision, so a rotation within the same minute produces the
                // same name and keeps appending to that file.
                _lastLoadLogPath =
                    string.Format(loadLogFile, DateTime.Now.ToString("__dd.MM.yy_HH.mm"));
            }

            // Any error here is swallowed, so a failed load-log write never stops the pulse loop.
            File.AppendAllLines(_lastLoadLogPath, new[] { info }, Encoding.UTF8);
        }
        catch (Exception)
        {
            //ignore
        }
    }
}
