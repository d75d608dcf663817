/*
 * Runs a multi-step conversion job described by an XML task file. The constructor reads that file
 * twice: once deserialized into a TaskContainer, which InternalConvert sends to either the
 * MyOffice task converter or TaskConverter, and once walked as XML into an array of ProcessInfo
 * steps. Convert executes the steps in order, stopping at the first failure. Each step runs either
 * through the base converter or, for steps named "auto", through a converter built by the injected
 * factory. When every step succeeds, the task file is moved to the output path, and in all cases
 * the step input files are deleted five seconds later by a timer.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Serialization;
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Localization;
using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.Converter.Helpers;
using Microsoft.Extensions.Logging;
using System.Timers;
using Briraria.Platform.Converter.Module.Logging;
using Briraria.Platform.Converter.Module.Localization;
using Briraria.Platform.Converter.Module.Types;
using Briraria.Platform.Logging;
using LogLevel = Briraria.Platform.Converter.Module.Logging.LogLevel;

namespace Briraria.Platform.Converter.Module.Converters
{
    public partial class ConvertTask: Converter
    {

        /// <summary>
        /// Null when deserialization fails or yields no Input.InputFile; InternalConvert then falls
        /// back to GetTaskParam().
        /// </summary>
        private TaskContainer _taskContainer;
        /// <summary>
        /// Starts as an empty array and stays empty if the XML can't be loaded, in which case
        /// Convert runs no steps.
        /// </summary>
        private ProcessInfo[] _processInfos;

        public const string AUTO = "auto";

        /// <summary>
        /// Set only for the step currently running, when its duration attribute parses, and reset
        /// to null after that step.
        /// </summary>
        public TimeSpan? ProcessPeriod { get; set; }

        private ILogger _logger;

        /// <summary>
        /// Index of the step being executed, set by Convert so that PrepareArguments builds the
        /// arguments for that step.
        /// </summary>
        private int _index;

        /// <summary>
        /// One GUID per task instance, passed as the last argument of every step.
        /// </summary>
        private string _windowId = Guid.NewGuid().ToString();

        /// <summary>
        /// Конструктор для обработки задачи
        /// </summary>
        /// <param name="input">входной файл</param>
        /// <param name="output">результирующий pdf файл</param>
        /// <param name="logger">класс логирования</param>
        public ConvertTask(string input, 
            string output,
            PdfFormat pdfFormat, 
            PdfVersion pdfVersion,
            int pdfExportOptimize,
            ILogger logger,
            bool useMemoryOptimization,
            string tempFolderForMemory,
            Func<string, string, ILogger, IConverter> converterFactory
            ) 
            : base(input, output, TaskFactoryTypes.ManyProcesses, pdfFormat, pdfVersion, pdfExportOptimize, useMemoryOptimization, tempFolderForMemory)
        {
            if (_logger == null)
            {
                // Assigned before SetProcessInfosFromTask, which logs through _logger.
                _logger = logger;
            }
            _converterFactory = converterFactory;
            SetProcessInfosFromTask(input);
        }

        protected override void InternalConvert(ILogger logger, bool overwrite, 
            PdfFormat pdfFormat,
            PdfVersion pdfVersion,
            int pdfExportOptimize)
        {
            var taskContainer = _taskContainer ?? GetTaskParam();
            bool isModExistsMyOffice = Settings.Current.UseDocAPIForMyOfficeWord;
            // MyOffice handling needs three conditions: the module is loaded,
            // UseDocAPIForMyOfficeWord is enabled, and the input is detected as a MyOffice Word
            // file. Anything else goes to TaskConverter. The MyOffice path does not receive
            // pdfExportOptimize.
            var mo = new MyOfficeDetectHelper(taskContainer.Input.InputFile);
            
            if (mo.IsModuleLoaded() && isModExistsMyOffice)
            {
                if (mo.TypeFileMyOffice == TypeFileMyOffice.MyOfficeWord)
                    ConvertTaskMyOffice.Convert(logger, Settings.Current.ServiceProvider, taskContainer, overwrite,
                        pdfFormat, pdfVersion);
                else
                    TaskConverter.Convert(logger, taskContainer, overwrite, pdfFormat, pdfVersion, pdfExportOptimize);
            }
            else
                TaskConverter.Convert(logger, taskContainer, overwrite, pdfFormat, pdfVersion, pdfExportOptimize);
        }

        /// <summary>
        /// Same branching as the overload above; only the TaskConverter path receives the
        /// memory-optimization options.
        /// </summary>
        protected override void InternalConvert(ILogger logger, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize, bool useMemoryOptimization,
            string tempFolderForMemory)
        {
            var taskContainer = _taskContainer ?? GetTaskParam();
            bool isModExistsMyOffice = Settings.Current.UseDocAPIForMyOfficeWord;
            var mo = new MyOfficeDetectHelper(taskContainer.Input.InputFile);
            
            if (mo.IsModuleLoaded() && isModExistsMyOffice)
            {
                if (mo.TypeFileMyOffice == TypeFileMyOffice.MyOfficeWord)
                    ConvertTaskMyOffice.Convert(logger, Settings.Current.ServiceProvider, taskContainer, overwrite,
                        pdfFormat, pdfVersion);
                else
                    TaskConverter.Convert(logger, taskContainer, overwrite, pdfFormat, pdfVersion, pdfExportOptimize,
                        useMemoryOptimization, tempFolderForMemory);
            }
            else
                TaskConverter.Convert(logger, taskContainer, overwrite, pdfFormat, pdfVersion, pdfExportOptimize,
                    useMemoryOptimization, tempFolderForMemory);
        }
        
        private const string INPUT_PARAMETER = "-input";
        private const string ATTACH_PARAMETER = "-attach";
        private const string OUTPUT_PARAMETER = "-output";
        private const string IGNORE_PARAMETER = "-ignore";
        private const string CLEAR_PARAMETER = "-clear";

        /// <summary>
        /// Получение информации для процесса
        /// </summary>
        /// <param name="taskFile">Файл задачи</param>
        private void SetProcessInfosFromTask(string taskFile)
        {
            _logger.LogDebug("ConvertTask. SetProcessInfosFromTask file={taskFile}", taskFile);

            try
            {
                // Any exception here, including a missing file, is caught and logged as an
                // old-format task, leaving _taskContainer null.
                _taskContainer = XmlSerializationHelper.DeserializeFromFile<TaskContainer>(taskFile);

                if (_taskContainer?.Input?.InputFile == null)
                    _taskContainer = null;
            }
            catch (Exception ex)
            {
                _taskContainer = null;
                _logger.LogError(ex, "ConvertTask. Задача старого формата. file={taskFile}", taskFile);
                LogManager.Current.WriteToLog(LogLevel.Error, ConverterModuleLocalization.ConverterTaskOldFormat,
                    taskFile);
            }

            _processInfos = new ProcessInfo[0];

            try
            {
                var xtaskContainer = XDocument.Load(taskFile).Element("TaskContainer");
                // Each Process element becomes one step. ProcessFileName gives the file name and
                // the optional duration attribute gives the step time. Each Arguments/Argument
                // element becomes an argument whose argumentType, if present, must match an
                // ArgumentType name exactly, or Enum.Parse throws.
                _processInfos = xtaskContainer.Elements("Process").Select(x => new ProcessInfo
                {
                    FileName = x.Element("ProcessFileName").Value,
                    Duration = x.Attribute("duration")?.Value,
                    Arguments = x.Element("Arguments").Elements("Argument").Select(y => new ProcessArgument
                    {
                        Text = y.Value,
                        argType = (y.Attribute("argumentType") != null)
                            ? (ArgumentType)Enum.Parse(typeof(ArgumentType), y.Attribute("argumentType").Value)
                            : default(ArgumentType)
                    }).ToArray()
                }).ToArray();
            }
            catch (XmlException ex)
            {
                // Only XmlException is caught here. A Process without ProcessFileName or
                // Arguments, an unknown argumentType, or an unreadable file throws out of the
                // constructor.
                _logger.LogError(ex, "ConvertTask. Ошибка. file={taskFile}", taskFile);
                LogManager.Current.WriteToLog(LogLevel.Error, ConverterModuleLocalization.ConverterTaskError, ex.Message);
            }
        }

        protected string PrepareArguments()
        {
            var sb = new StringBuilder();

            // Optional leading token from PathHelper.GetTypeName for the step's file name; it is
            // omitted when the call returns null.
            var typeName = PathHelper.GetTypeName(_processInfos[_index].FileName);
            if (typeName != null)
            {
                sb.Append(" ").Append(typeName);
            }

            // Arguments marked ignore are dropped; the rest are normalized and wrapped in quotes.
            // For example, a null typeName with arguments input "a.doc", ignore "z" and another
            // type "p" gives ' "<Data path for a.doc>" "p" <_windowId>'.
            foreach (var x in _processInfos[_index].Arguments.Where(x => x.argType != ArgumentType.ignore))
            {
                sb.Append(" ").Append("\"" + NormalizeArgument(x) +"\"");
            }

            sb.Append(" ").Append(_windowId);

            return sb.ToString();
        }

        private string NormalizeArgument(ProcessArgument arg)
        {
            // Input and output arguments are confined to the Data folder and then normalized; any
            // other type is passed through unchanged.
            switch (arg.argType)
            {
                case ArgumentType.input:
                    {
                        return PathHelper.NormalizeInputFileName(CombineWithDataFolder(arg.Text));
                    }
                case ArgumentType.output:
                    {
                        return PathHelper.NormalizeOutputFileName(CombineWithDataFolder(arg.Text));
                    }
                default:
                    return arg.Text;
            }
        }

        /// <summary>
        /// Путь внутри папки Data
        /// </summary>
        private static string CombineWithDataFolder(string relativePath)
        {
            // Returns the relative Data path, not the full path; the full paths are used only for
            // the containment check.
            var combined = Path.Combine("Data", relativePath ?? string.Empty);
            var baseFolder = Path.GetFullPath("Data");
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops a sibling folder such as DataOld from passing the
                // prefix test.
                baseFolder += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(combined);
            // Uses an ordinal comparison. For example, "sub/a.doc" returns Data/sub/a.doc, and
            // "../a.doc" resolves beside Data and throws. A null or empty path resolves to the
            // Data folder itself, which lacks the trailing separator and also throws.
            if (!fullPath.StartsWith(baseFolder, StringComparison.Ordinal))
            {
                throw new ArgumentException(string.Format("Путь выходит за пределы папки Data: {0}", relativePath));
            }
            return combined;
        }

        private void AutoConvert(ProcessInfo processInfo,
            ILogger logger)
        {
            // Needs exactly two arguments, taken by position as input then output; any other count
            // fails the step.
            if (processInfo.Arguments.Length != 2)
            {
                _info.success = false;
                _info.message = string.Format(ConverterModuleLocalization.SpecifyArgsForTaskType, AUTO);
                return;
            }

            var inputArg = processInfo.Arguments[0];
            var outputArg = processInfo.Arguments[1];

            // NormalizeArgument still applies each argument's own type, so an argument not typed
            // input or output reaches the factory as raw text.
            var converter = _converterFactory(NormalizeArgument(inputArg), NormalizeArgument(outputArg), logger);

            if (converter == null)
            {
                _info.success = false;
                _info.message = string.Format(ConverterModuleLocalization.FileCannotBeConverted + GlobalLocalizedParams.Template0 + ConverterModuleLocalization.NoCorrespondingConverter, inputArg);
                return;
            }

            // A nested task converter is refused, so an auto step can't start another task run.
            if (converter is ConvertTask)
            {
                _info.success = false;
                _info.message = string.Format(ConverterModuleLocalization.NoTasksAutoConvert, inputArg, AUTO);
                return;
            }

            try
            {
                // The step's result is the nested converter's success and message; an exception is
                // recorded as a failure and logged instead of propagating.
                converter.Convert(logger);
                _info.success = converter.Info.success;
                _info.message = converter.Info.message;
            }
            catch (Exception ex)
            {
                _info.message = string.Format("\r\n{0}", ex.ToString());
                _info.success = false;
                logger.LogError(ex, "ConvertTask. private void AutoConvert. Ошибка автоконвертации. Файл: {file}", inputArg);
            }
        }

        /// <summary>
        /// Последовательная конвертация
        /// </summary>
        public override void Convert(ILogger logger)
        {
            try
            {
                logger.LogDebug("ConvertTask. public override void Convert(ILogger logger)");
                for (var i = 0; i < _processInfos.Length; i++)
                {
                    _index = i;

                    var processInfo = _processInfos[i];

                    TimeSpan duration;
                    // A missing or unparsable duration leaves ProcessPeriod null for the step; for
                    // example, "00:02:00" sets two minutes.
                    if (!string.IsNullOrEmpty(processInfo.Duration) &&
                        TimeSpan.TryParse(processInfo.Duration, out duration))
                    {
                        ProcessPeriod = duration;
                    }
                    // The file name "auto" matches in any letter case; other names run the base
                    // conversion for the current _index.
                    if (processInfo.FileName?.ToLowerInvariant() == AUTO)
                    {
                        AutoConvert(processInfo, logger);
                    }
                    else
                    {
                        base.Convert(logger);
                    }
                    ProcessPeriod = null;

                    // Each step records the shared Info.success; on a failure the loop breaks, so
                    // later steps keep their previous Success value.
                    _processInfos[i].Success = Info.success;

                    if (!Info.success)
                    {
                        break;
                    }
                }

                if (Info.success)
                {
                    logger.LogDebug("ConvertTask. override void Convert. MakeSucess");
                    // Reached only after every step succeeded, since Info.success still holds the
                    // last executed step's result.
                    MakeSucess();
                }

                // Scheduled on success and failure alike, including from the catch below.
                ScheduleFileDeletion();
            }
            catch (Exception ex)
            {
                _info.message = string.Format("\r\n{0}", ex.ToString());
                _info.success = false;
                logger.LogError(ex, "ConvertTask. override void Convert. Ошибка конвертации.");
                ScheduleFileDeletion();
            }
        }

        /// <summary>
        /// Запланировать удаление файлов (через 5 секунд)
        /// </summary>
        private void ScheduleFileDeletion()
        {
            _logger.LogDebug("ConvertTask. ScheduleFileDeletion Convert Delete Files");
            // A one-shot five-second timer. Convert returns without waiting, and the handler
            // disposes the timer before deleting files on a thread-pool thread.
            var timer = new System.Timers.Timer
            {
                AutoReset = false,
                Interval = 5000,
            };
            timer.Elapsed += (s, arg) => { timer.Dispose(); DeleteFiles(_processInfos); };
            timer.Start();
        }
        
        /// <summary>
        /// Удаления файлов
        /// </summary>
        private void DeleteFiles(ProcessInfo[] processInfos)
        {
            foreach (var processInfo in processInfos)
            {
                // Only input-typed arguments are deleted. Distinct applies per step, so a file
                // used by two steps is attempted twice, and the second attempt finds nothing.
                foreach (var fileName in processInfo.Arguments.Where(x => x.argType == ArgumentType.input)
                    .Select(x => x.Text)
                    .Distinct())
                {
                    DeleteFile(fileName);
                }
            }
        }

        /// <summary>
        /// Завершить задачу
        /// </summary>
        private void MakeSucess()
        {
            try
            {
                // Copies the task file to the output, overwriting any existing file, then deletes
                // the original. A failure in either step is logged and not rethrown, so the task's
                // result stays as it was.
                File.Copy(_info.inputFile, _info.outputFile, true);
                if (File.Exists(_info.inputFile))
                {
                    File.Delete(_info.inputFile);
                }
                LogManager.Current.WriteToLog(LogLevel.Info, ConverterModuleLocalization.FileMovedTo,
                    PathHelper.GetLastDirectoryAndFile(_info.inputFile), PathHelper.GetLastDirectoryAndFile(_info.outputFile));
            }
            catch (Exception ex)
            {
                LogManager.Current.WriteToLog(LogLevel.Info, ConverterModuleLocalization.FileDidntMovedTo,
                    PathHelper.GetLastDirectoryAndFile(_info.inputFile), PathHelper.GetLastDirectoryAndFile(_info.outputFile), ex.Message);
            }
        }

        #region DeleteFiles

        /// <summary>
        /// Удаление файла
        /// </summary>
        private void DeleteFile(string fileName)
        {
            try
            {
                // Resolves through the Data folder again; a path outside it throws
                // ArgumentException, which the catch logs.
                fileName = PathHelper.NormalizeInputFileName(CombineWithDataFolder(fileName));
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                    LogManager.Current.WriteToLog(LogLevel.Info, ConverterModuleLocalization.FileDeleted,
                        PathHelper.GetLastDirectoryAndFile(fileName));
                }
                else
                {
                    // When the path names a directory rather than a file, it is removed
                    // recursively; when neither exists, nothing happens.
                    if (Directory.Exists(fileName))
                    {
                        Directory.Delete(fileName, true);
                        LogManager.Current.WriteToLog(LogLevel.Info, ConverterModuleLocalization.DirectoryDeleted,
                            fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Current.WriteToLog(LogLevel.Error, ConverterModuleLocalization.FileNotDeleted, fileName,
                    ex.Message);
            }
        }
        #endregion

        #region Auto converter

        /// <summary>
        /// Supplied by the constructor and used only by AutoConvert to pick a converter for an
        /// input/output pair.
        /// </summary>
        Func<string, string, ILogger, IConverter> _converterFactory;

        #endregion
    }
}
