using System;
using System.IO;
using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Converter.Module.Localization;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Converter.Module
{
    #region Settings Objects

    /// <summary>
    /// Хранилище настроек
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Lazily created process-wide instance; the null check and assignment are not
        /// synchronized, so two threads hitting Current first at the same time could each build
        /// one.
        /// </summary>
        private static Settings _current;
        /// <summary>
        /// Текущие настройки
        /// </summary>
        public static Settings Current
        {
            get
            {
                // Creates the instance on first access, so Current never returns null.
                return _current ?? (_current = new Settings());
            }
        }

        /// <summary>
        /// Закрыть настройки
        /// </summary>
        public void Close()
        {
            if (_current != null)
            {
                // Drops the shared instance; the next read of Current builds a fresh Settings with
                // every property reset, including ServiceProvider.
                _current = null;
            }
        }

        /// <summary>
        /// Базовая директория переменных данных
        /// </summary>
        public string BaseVarDirPath { get; set; }

        /// <summary>
        /// Рабочая директория
        /// </summary>
        public string WorkDir { get; set; }

        /// <summary>
        /// Входящая директория.
        /// </summary>
        public string InputDir
        {
            get
            {
                return Path.Combine(WorkDir, "input");
            }
        }

        /// <summary>
        /// Исходящая директория
        /// </summary>
        public string OutputDir
        {
            get
            {
                return Path.Combine(WorkDir, "output");
            }
        }

        /// <summary>
        /// Директория журналов
        /// </summary>
        public string LogDir
        {
            get
            {
                return Path.Combine(WorkDir, "log");
            }
        }

        /// <summary>
        /// Директория журналов выгрузки
        /// </summary>
        public string LogLoadDir
        {
            get
            {
                return Path.Combine(LogDir, "load");
            }
        }

        /// <summary>
        /// Временная директория
        /// </summary>
        public string TempDir
        {
            get
            {
                return Path.Combine(WorkDir, "temp");
            }
        }

        /// <summary>
        /// Директория шрифтов
        /// </summary>
        public string FontsDir
        {
            get
            {
                return Path.Combine(WorkDir, "fonts");
            }
        }

        /// <summary>
        /// Максимальный рамер журнала (в мегабайтах)
        /// </summary>
        public long LogSize { get; set; }

        /// <summary>
        /// Количество дней хранения журнала
        /// </summary>
        public long KeepLogDays { get; set; }

        /// <summary>
        /// Формат PDF
        /// </summary>
        public PdfFormat PdfFormat { get; set; }

        /// <summary>
        /// Формат PDF для задач и шаблонов
        /// </summary>
        public PdfFormat PdfTaskFormat { get; set; }

        /// <summary>
        /// Версия PDF
        /// </summary>
        public PdfVersion PdfVersion { get; set; }

        /// <summary>
        /// Число одновременно запущеных дочерних процессов Aspose
        /// </summary>
        public int CountProcesses { get; set; }

        /// <summary>
        /// Время до принудительного закрытия дочерних процессов Aspose
        /// </summary>
        public TimeSpan KillProcessTimer { get; set; }

        /// <summary>
        /// Оптимизировать PDF
        /// </summary>
        public int PdfExportOptimize { get; set; }

        /// <summary>
        /// Использовать оптимизацию памяти
        /// </summary>
        public bool UseMemoryOptimization { get; set; }

        /// <summary>
        /// Папка для хранения файлов при конвертации
        /// </summary>
        public bool UseTempFolderForMemory { get; set; }

        /// <summary>
        /// Путь к папке
        /// </summary>
        public string TempFolderForMemory { get; set; }

        /// <summary>
        /// Поддерживаемые расширения файлов документов Word
        /// </summary>
        public string[] WordExt { get; set; }

        /// <summary>
        /// Поддерживаемые расширения файлов текстовых документов
        /// </summary>
        public string[] TextExt { get; set; }

        /// <summary>
        /// Поддерживаемые расширения файлов таблиц Excel
        /// </summary>
        public string[] ExcelExt { get; set; }

        /// <summary>
        /// Поддерживаемые расширения файлов презентаций PowerPoint
        /// </summary>
        public string[] PowerPointExt { get; set; }

        /// <summary>
        /// Поддерживаемые расширения файлов изображений
        /// </summary>
        public string[] ImageExt { get; set; }

        /// <summary>
        /// Поддерживаемые расширения файлов Html
        /// </summary>
        public string[] HtmlExt { get; set; }

        /// <summary>
        /// Поддерживаемые расширения файлов Task
        /// </summary>
        public string[] TaskExt { get; set; }

        /// <summary>
        /// Поддерживаемые расширения файлов
        /// </summary>
        public string AllSupportedFormat { get; set; }

        /// <summary>
        /// Идентификатор сервиса
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// Максимальный размер кэша (в МБ)
        /// </summary>
        public long MaxCacheSize { get; set; }

        /// <summary>
        /// Имя группы
        /// </summary>
        public string AppBindingName { get; set; }
        /// <summary>
        /// Тип группы (доменное имя либо localhost)
        /// </summary>
        public string AppBindingType { get; set; }
        /// <summary>
        /// Порт группы
        /// </summary>
        public string AppBindingPort { get; set; }
        /// <summary>
        /// Положение провайдера IService
        /// </summary>
        public IServiceProvider ServiceProvider { get; set; }
        /// <summary>
        /// Использование MyOffice API для конвертации документов Word
        /// </summary>
        public bool UseDocAPIForMyOfficeWord { get; set; }
        /// <summary>
        /// Использование MyOffice API для конвертации документов Excel
        /// </summary>
        public bool UseDocAPIForMyOfficeExcel { get; set; }
        /// <summary>
        /// конвертировать в MyOffice Word
        /// </summary>
        public bool ConvertMyOfficeWord { get; set; }
        /// <summary>
        /// конвертировать в MyOffice Excel
        /// </summary>
        public bool ConvertMyOfficeExcel { get; set; }
        /// <summary>
        /// Получить текущий номер обновления конвертера (версия в ChangeLog.txt)
        /// </summary>
        public long CurrentUpdate { get; private set; }

        /// <summary>
        /// Проинициализировать настройки
        /// </summary> 
        [Obsolete]
        public void Init(IConfigurationSection settings)
        {
            // The section argument is ignored; this overload behaves exactly like Init().
            Init();
        }

        /// <summary>
        /// Resets WorkDir to empty, so Validate throws until a caller assigns a real working folder
        /// after Init.
        /// </summary>
        public void Init()
        {
            WorkDir = "";
            // CurrentUpdate is only ever set here, to 3.
            CurrentUpdate = 3;
        }

        /// <summary>
        /// Проверка заполнения настроек 
        /// </summary>
        public void Validate()
        {
            // Call only after WorkDir is set. Creates any missing working folder, then checks
            // access; Directory.CreateDirectory also creates missing parents, so LogLoadDir works
            // even without LogDir.
            try
            {
                // Must come first: with an empty WorkDir every derived path would be relative to
                // the process working folder.
                if (string.IsNullOrEmpty(WorkDir))
                {
                    throw new Exception(ConverterModuleLocalization.SettingWorkDirEmptyError);
                }

                if (!Directory.Exists(InputDir))
                {
                    Directory.CreateDirectory(InputDir);
                }

                if (!Directory.Exists(OutputDir))
                {
                    Directory.CreateDirectory(OutputDir);
                }

                if (!Directory.Exists(LogDir))
                {
                    Directory.CreateDirectory(LogDir);
                }

                if (!Directory.Exists(LogLoadDir))
                {
                    Directory.CreateDirectory(LogLoadDir);
                }

                if (!Directory.Exists(FontsDir))
                {
                    Directory.CreateDirectory(FontsDir);
                }

                if (!Directory.Exists(TempDir))
                {
                    Directory.CreateDirectory(TempDir);
                }

                // Runs after the folders are created so the access check sees existing
                // directories; the input folder is checked with the flag true, the output and log
                // folders with false.
                if (!CheckIODirectories())
                {
                    throw new Exception(ConverterModuleLocalization.NoAvailableWorkingDirectories);
                }

                // The Data subfolders of input and output are created only once the access check
                // has passed.
                var taskInDir = Path.Combine(InputDir, "Data");
                if (!Directory.Exists(taskInDir))
                {
                    Directory.CreateDirectory(taskInDir);
                }

                var taskOutDir = Path.Combine(OutputDir, "Data");
                if (!Directory.Exists(taskOutDir))
                {
                    Directory.CreateDirectory(taskOutDir);
                }
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line.
                throw ex;
            }
        }

        /// <summary>
        /// Returns false if any of the input, output or log folders fails
        /// PathHelper.CheckDirectory; the fonts, temp and load-log folders are not checked here.
        /// </summary>
        private bool CheckIODirectories()
        {
            if (!PathHelper.CheckDirectory(InputDir, true) ||
            !PathHelper.CheckDirectory(OutputDir, false) ||
            !PathHelper.CheckDirectory(LogDir, false))
            {
                return false;
            }

            return true;
        }
    }
    #endregion
}
