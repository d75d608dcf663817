namespace Briraria.Platform.Converter.Module.Localization {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ConverterModuleLocalization {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ConverterModuleLocalization() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Briraria.Platform.Converter.Module.Localization.ConverterModuleLocalization", typeof(ConverterModuleLocalization).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало конвертации документа &quot;{0}&quot; {1}.
        /// </summary>
        public static string BeginConverting {
            get {
                return ResourceManager.GetString("BeginConverting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начат останов задачи конвертера: {0}.
        /// </summary>
        public static string BeginStopBackTask {
            get {
                return ResourceManager.GetString("BeginStopBackTask", resourceCulture);
            }
        }

        /// <summary>
        /// Ищет локализованную строку, похожую на Запуск {0}.
        /// </summary>
        public static string CacheCleanerStart {
            get {
                return ResourceManager.GetString("CacheCleanerStart", resourceCulture);
            }
        }

        /// <summary>
        /// Ищет локализованную строку, похожую на Запущена проверка кэша {0}.
        /// </summary>
        public static string CacheCleanerStartCycle {
            get {
                return ResourceManager.GetString("CacheCleanerStartCycle", resourceCulture);
            }
        }

        /// <summary>
        /// Ищет локализованную строку, похожую на Проверка кэша завершена {0}.
        /// </summary>
        public static string CacheCleanerFinished {
            get {
                return ResourceManager.GetString("CacheCleanerFinished", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}:{1}{2}.
        /// </summary>
        public static string ConverterAppException {
            get {
                return ResourceManager.GetString("ConverterAppException", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка конвертации: {0}.
        /// </summary>
        public static string ConverterDoConvertError {
            get {
                return ResourceManager.GetString("ConverterDoConvertError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка: {0}.
        /// </summary>
        public static string ConverterError {
            get {
                return ResourceManager.GetString("ConverterError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка: {0}.
        /// </summary>
        public static string ConverterTaskError
        {
            get
            {
                return ResourceManager.GetString("ConverterTaskError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнение задачи запрещено. Неактуальный формат текста задачи: {0}.
        /// </summary>
        public static string ConverterTaskOldFormat
        {
            get
            {
                return ResourceManager.GetString("ConverterTaskOldFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно добавить файл &quot;{0}&quot; в очередь.
        /// </summary>
        public static string ConvertFailed {
            get {
                return ResourceManager.GetString("ConvertFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно добавить файл &quot;{0}&quot; в очередь.
        /// </summary>
        public static string ConvertOverLoadFailed
        {
            get {
                return ResourceManager.GetString("ConvertOverLoadFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Конвертация выполнена.
        /// </summary>
        public static string ConvertFinished {
            get {
                return ResourceManager.GetString("ConvertFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Директория &quot;{0}&quot; удалена.
        /// </summary>
        public static string DirectoryDeleted {
            get {
                return ResourceManager.GetString("DirectoryDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить список файлов: {0}.
        /// </summary>
        public static string FailedToGetListOfFiles {
            get {
                return ResourceManager.GetString("FailedToGetListOfFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл &quot;{0}&quot; добавлен в очередь.
        /// </summary>
        public static string FileAddedToQueue {
            get {
                return ResourceManager.GetString("FileAddedToQueue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл &quot;{0}&quot; имеет формат, который не предназначен для конвертации.
        /// </summary>
        public static string FileCannotBeConverted {
            get {
                return ResourceManager.GetString("FileCannotBeConverted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл &quot;{0}&quot; удален.
        /// </summary>
        public static string FileDeleted {
            get {
                return ResourceManager.GetString("FileDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось перенести файл &quot;{0}&quot; в &quot;{1}&quot;.
        /// </summary>
        public static string FileDidntMovedTo {
            get {
                return ResourceManager.GetString("FileDidntMovedTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно конвертировать файл &quot;{0}&quot;: файл существует в обоих каталогах.
        /// </summary>
        public static string FileExistsConverNotCompl {
            get {
                return ResourceManager.GetString("FileExistsConverNotCompl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл &quot;{0}&quot; перенесен в &quot;{1}&quot;.
        /// </summary>
        public static string FileMovedTo {
            get {
                return ResourceManager.GetString("FileMovedTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось удалить файл &quot;{0}&quot;.
        /// </summary>
        public static string FileNotDeleted {
            get {
                return ResourceManager.GetString("FileNotDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для файла &quot;{0}&quot; создан html &quot;{1}&quot;.
        /// </summary>
        public static string HtmlWasCreated {
            get {
                return ResourceManager.GetString("HtmlWasCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Html &quot;{0}&quot; удален.
        /// </summary>
        public static string HtmlWasDeleted {
            get {
                return ResourceManager.GetString("HtmlWasDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется инициализация.
        /// </summary>
        public static string Initilizations {
            get {
                return ResourceManager.GetString("Initilizations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запуск {0}.
        /// </summary>
        public static string MarkedFilesStart {
            get {
                return ResourceManager.GetString("MarkedFilesStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для работы конвертера необходимо указать корректные параметры доступа к хранилищу.
        /// </summary>
        public static string NeedSetupFileStorage {
            get {
                return ResourceManager.GetString("NeedSetupFileStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет доступных рабочих директорий.
        /// </summary>
        public static string NoAvailableWorkingDirectories {
            get {
                return ResourceManager.GetString("NoAvailableWorkingDirectories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет конвертеров с примерами доступа, проверьте настройки доступа.
        /// </summary>
        public static string NoConverterExampleCheckSettings {
            get {
                return ResourceManager.GetString("NoConverterExampleCheckSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не найден соответствующий файлу конвертер &quot;{0}&quot;.
        /// </summary>
        public static string NoCorrespondingConverter {
            get {
                return ResourceManager.GetString("NoCorrespondingConverter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при добавлении файла &quot;{0}&quot;: не удалось найти подходящий локальный конвертер.
        /// </summary>
        public static string NoFoundLocalConverter {
            get {
                return ResourceManager.GetString("NoFoundLocalConverter", resourceCulture);
            }
        }

        public static string NoFoundPulseTxt
        {
            get {
                return ResourceManager.GetString("NoFoundPulseTxt", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл &quot;{0}&quot; отсутствует. Нет html.
        /// </summary>
        public static string NoHtmlFileExist {
            get {
                return ResourceManager.GetString("NoHtmlFileExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не заданы файлы для автоматического преобразования.
        /// </summary>
        public static string NoTasksAutoConvert {
            get {
                return ResourceManager.GetString("NoTasksAutoConvert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет рабочих конвертеров.
        /// </summary>
        public static string NoWorkingConverters {
            get {
                return ResourceManager.GetString("NoWorkingConverters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет доступных рабочих конвертеров.
        /// </summary>
        public static string NoWorkingConvInstAvailable {
            get {
                return ResourceManager.GetString("NoWorkingConvInstAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно записать файл &quot;{0}&quot;. Возможно оно используется другим процессом.
        /// </summary>
        public static string PulseFileWriteError {
            get {
                return ResourceManager.GetString("PulseFileWriteError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при добавлении файла, файл &quot;{0}&quot; не должен быть в подкаталоге &quot;{1}&quot; .
        /// </summary>
        public static string SafeAddFilesForConvert {
            get {
                return ResourceManager.GetString("SafeAddFilesForConvert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Служба недоступна. Попробуйте повторить запрос позже.
        /// </summary>
        public static string ServiceUnavailable {
            get {
                return ResourceManager.GetString("ServiceUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось установить рабочую директорию. Директория является пустой..
        /// </summary>
        public static string SettingWorkDirEmptyError {
            get {
                return ResourceManager.GetString("SettingWorkDirEmptyError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось установить рабочую директорию {0}..
        /// </summary>
        public static string SettingWorkDirError
        {
            get {
                return ResourceManager.GetString("SettingWorkDirError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Для задачи &quot;{0}&quot; нужно указать входящий файл или исходящий файл.
        /// </summary>
        public static string SpecifyArgsForTaskType
        {
            get {
                return ResourceManager.GetString("SpecifyArgsForTaskType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запуск {0}.
        /// </summary>
        public static string Started {
            get {
                return ResourceManager.GetString("Started", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Останов задачи конвертера: {0}.
        /// </summary>
        public static string StoppingBackTask {
            get {
                return ResourceManager.GetString("StoppingBackTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запуск {0}.
        /// </summary>
        public static string TemplateFilesStart {
            get {
                return ResourceManager.GetString("TemplateFilesStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запущена конвертация доступных шаблонов {0}.
        /// </summary>
        public static string TemplateFilesStartCycle {
            get {
                return ResourceManager.GetString("TemplateFilesStartCycle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конвертация доступных шаблонов завершена {0}.
        /// </summary>
        public static string TemplateFilesFinished {
            get {
                return ResourceManager.GetString("TemplateFilesFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменен рабочий каталог.
        /// </summary>
        public static string WorkDirectoryChanged {
            get {
                return ResourceManager.GetString("WorkDirectoryChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получен запрос на добавление в конвертацию множества файлов.
        /// </summary>
        public static string WaitingFiles {
            get {
                return ResourceManager.GetString("WaitingFiles", resourceCulture);
            }
        }
    }
}
