/*
 * Runs a concrete conversion under a watchdog timeout and stores the outcome in the inherited
 * _info. Convert applies the overwrite rule, derives the timeout from
 * Settings.Current.KillProcessTimer and passes it to RunConvert. RunConvert runs DoConvert on a
 * pool task and waits for it. DoConvert calls one of the two abstract InternalConvert overloads
 * and records success, or sends exceptions through ProcessError. Subclasses supply only
 * InternalConvert; the PDF and memory settings are fixed at construction.
 */
using Briraria.Platform.Converter.Module.Logging;
using Briraria.Platform.Converter.Module.Localization;
using Microsoft.Extensions.Logging;
using Briraria.Platform.Converter.Module.Types;
using Briraria.Platform.Converter.Types;
using System.Threading;
using System.Threading.Tasks;
using IO = System.IO;
using Briraria.Platform.Converter.Module.Helpers;
using LogLevel = Briraria.Platform.Converter.Module.Logging.LogLevel;

namespace Briraria.Platform.Converter.Module.Converters
{
    public abstract class Converter : ConverterBase
    {
        private bool _overwrite;
        private PdfFormat _pdfFormat;
        private PdfVersion _pdfVersion;
        private int _pdfExportOptimize;
        private bool _useMemoryOptimization;
        private string _tempFolderForMemory;

        /// <summary>
        /// Leaves the memory options at false and null, so DoConvert always takes the five-argument
        /// InternalConvert for converters built this way.
        /// </summary>
        public Converter(string input, string output, TaskFactoryTypes taskFactoryType,
            PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
            : base(input, output, taskFactoryType)
        {
            _pdfFormat = pdfFormat;
            _pdfVersion = pdfVersion;
            _pdfExportOptimize = pdfExportOptimize;
            _overwrite = true;
        }

        protected Converter(string input, string output, TaskFactoryTypes taskFactoryType,
            PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize, bool useMemoryOptimization, string tempFolderForMemory)
            : base(input, output, taskFactoryType)
        {
            _pdfFormat = pdfFormat;
            _pdfVersion = pdfVersion;
            _pdfExportOptimize = pdfExportOptimize;
            _overwrite = true;
            _useMemoryOptimization = useMemoryOptimization;
            _tempFolderForMemory = tempFolderForMemory;
        }

        /// <summary>
        /// Выполнить конвертацию
        /// </summary>
        public override void Convert(ILogger logger)
        {
            logger.LogDebug("Converter. public override void Convert(ILogger logger)");

            // When overwriting is off and the output already exists, the run counts as a success
            // without converting, and the message records that the file exists.
            if (!_overwrite && IO.File.Exists(Info.outputFile))
            {
                _info.message = ConverterModuleLocalization.FileExistsConverNotCompl;
                _info.success = true;
                logger.LogDebug("Converter. файл уже существует." +
                        "Конвертация не была выполнена, файл: {file}", Info.outputFile);
                return;
            }

            var period = Settings.Current.KillProcessTimer;

            // Example: a 5-minute timer gives 6 minutes, while anything under 2 minutes, such as
            // 90 seconds, becomes exactly 1 minute.
            if (period < System.TimeSpan.FromMinutes(2))
                period = System.TimeSpan.FromMinutes(1);
            else
                period += System.TimeSpan.FromMinutes(1);

            RunConvert(period, logger);
        }

        void RunConvert(System.TimeSpan period, ILogger logger)
        {
            using var cancellationTokenSource = new CancellationTokenSource();

            var token = cancellationTokenSource.Token;
            try
            {
                // Cancellation ends only the wait. The conversion delegate is not interrupted and
                // can still write _info after RunConvert returns.
                cancellationTokenSource.CancelAfter(period);
                using (var task = Task.Run(() => DoConvert(logger), token))
                    task.Wait(token);
            }
            catch (System.OperationCanceledException ex)
            {
                // A timeout is only logged; _info is not updated in this branch.
                LogManager.Current.WriteToLog(3, "Converter. RunConvert" + " OperationCanceledException. Файл: " + Info.inputFile.GetLastDirectoryAndFile() + "; " + ex.ToString());
            }
            catch (System.Exception ex)
            {
                // DoConvert catches its own exceptions, so this branch sees failures in starting
                // or waiting on the task.
                LogManager.Current.WriteToLog(3, "Converter. RunConvert" + " Ошибка. Файл: " + Info.inputFile.GetLastDirectoryAndFile() + "; " + ex.ToString());
                logger.LogError(ex, "Converter. RunConvert" + " Ошибка. Файл: {file}", Info.inputFile);
                _info.message = $"\r\n{ex}";
                _info.success = false;
            }
        }

        async Task DoConvert(ILogger logger)
        {
            try
            {
                // The extended overload is chosen when either memory option is set; a non-empty
                // temp folder alone is enough.
                if (_useMemoryOptimization || !string.IsNullOrEmpty(_tempFolderForMemory))
                    InternalConvert(logger, _overwrite, _pdfFormat, _pdfVersion, _pdfExportOptimize, _useMemoryOptimization, _tempFolderForMemory);
                else
                    InternalConvert(logger, _overwrite, _pdfFormat, _pdfVersion, _pdfExportOptimize);
                // This is reached only when InternalConvert returns without throwing.
                _info.success = true;
            }
            catch (OverloadException ex)
            {
                ProcessError(logger, ex, StatusError.Overload);
            }
            catch (System.Exception ex)
            {
                // A ThreadAbortException is swallowed without touching _info.
                if (ex is not System.Threading.ThreadAbortException)
                {
                    ProcessError(logger, ex, StatusError.None);
                }
            }
        }

        /// <summary>
        /// Records the failure in both logs and overwrites success, message and statusError. The
        /// message keeps the full exception text, including the stack trace.
        /// </summary>
        void ProcessError(ILogger logger, System.Exception ex, StatusError statusError)
        {
            LogManager.Current.WriteToLog(LogLevel.Error, ConverterModuleLocalization.ConverterDoConvertError, ex.Message);
            logger.LogError(ex, "Converter. ");
            _info.success = false;
            _info.message = $"Converter. {ex}";
            _info.statusError = statusError;
        }

        protected abstract void InternalConvert(ILogger logger, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);
        protected abstract void InternalConvert(ILogger logger, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize,
            bool useMemoryOptimization, string tempFolderForMemory);
    }
}
