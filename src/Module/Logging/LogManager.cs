using System;
using System.IO;
using System.Text;
using Briraria.Platform.Converter.Module.Helpers;

namespace Briraria.Platform.Converter.Module.Logging
{
    /// <summary>
    /// Менеджер журнала событий
    /// </summary>
    internal class LogManager
    {
        private string _logDir;
        private string _logPath;
        private string _lastLogPath;
        private long _maxSize;
        private object _locker;

        /// <summary>
        /// Lazily created singleton; the first access is locked, so every thread gets the same one.
        /// </summary>
        private static LogManager _current;
        private static object _lockerSingletone = new object();
        /// <summary>
        /// Текущий Log менеджер
        /// </summary>
        public static LogManager Current
        {
            get
            {
                lock (_lockerSingletone)
                    return _current ?? (_current = new LogManager());
            }
        }

        /// <summary>
        /// Закрыть менеджер журнала
        /// </summary>
        public void Close()
        {
            if (_current != null)
            {
                _current = null;
                // After Close the old instance has no lock object, so a write through a reference
                // kept earlier fails inside lock with an exception.
                _locker = null;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        private LogManager()
        {
            _locker = new object();
        }

        /// <summary>
        /// Проинициализировать журнал событий
        /// </summary>
        /// <param name="logDir">Директория журналов</param>
        /// <param name="logSize">Максимальный размер (в Мб)</param>
        public void Init(string logDir, long logSize)
        {
            _logDir = logDir;
            // The {0} placeholder takes the time stamp, for example log__05.03.24_14.30.txt.
            _logPath = Path.Combine(_logDir, "log__{0}.txt");
            _maxSize = logSize;
        }

        /// <summary>
        /// Добавить сообщение в журнал
        /// </summary>
        /// <param name="level">Уровень сообщения</param>
        /// <param name="message">Сообщение</param>
        /// <param name="paramMessage">Параметры сообщения</param>
        public void WriteToLog(int level, string message, params object[] paramMessage)
        {
            WriteToLog(level, "", message, paramMessage);
        }

        /// <summary>
        /// Добавить сообщение в журнал
        /// </summary>
        /// <param name="level">Уровень сообщения</param>
        /// <param name="message">Сообщение</param>
        /// <param name="paramMessage">Параметры сообщения</param>
        public void WriteToLog(LogLevel level, string message, params object[] paramMessage)
        {
            WriteToLog((int)level, "", message, paramMessage);
        }

        /// <summary>
        /// Добавить сообщение в журнал
        /// </summary>
        /// <param name="level">Уровень сообщения</param>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="message">Сообщение</param>
        /// <param name="paramMessage">Параметры сообщения</param>
        private void WriteToLog(LogLevel level, string taskId, string message, params object[] paramMessage)
        {
            WriteToLog((int)level, taskId, message, paramMessage);
        }

        /// <summary>
        /// Добавить сообщение в журнал
        /// </summary>
        /// <param name="level">Уровень сообщения</param>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="message">Сообщение</param>
        /// <param name="paramMessage">Параметры сообщения</param>
        private void WriteToLog(int level, string taskId, string message, params object[] paramMessage)
        {
            if (string.IsNullOrEmpty(_logPath))
            {
                return;
            }

            // Starts a new file when there is no current one, it was deleted, or it is larger than
            // _maxSize MB (for 10: 10,485,760 bytes). Two rotations in the same minute give the
            // same name and keep appending to that file.
            if (string.IsNullOrEmpty(_lastLogPath) || !File.Exists(_lastLogPath) || GetFileLength(_lastLogPath) > (1024 * 1024 * _maxSize))
            {
                _lastLogPath = string.Format(_logPath, DateTime.Now.ToString("dd.MM.yy_HH.mm"));
            }

            string logLevel = null;

            // Any level other than Info or Warning is written as Error.
            switch (level)
            {
                case (int)LogLevel.Info:
                    logLevel = "Info";
                    break;
                case (int)LogLevel.Warning:
                    logLevel = "Warning";
                    break;
                default:
                    logLevel = "Error";
                    break;
            }

            string logLine = null;

            // A message given with no arguments is written as it is, braces and all.
            if (paramMessage != null && paramMessage.Length > 0)
                message = string.Format(message, paramMessage);

            if (string.IsNullOrEmpty(taskId))
                logLine = string.Format("{0}. {1:dd.MM.yyyy HH:mm:ss:ffff} {2}", logLevel, DateTime.Now, message);
            else
                logLine = string.Format("{0}.{3} {1:dd.MM.yyyy HH:mm:ss:ffff} {2}", logLevel, DateTime.Now, message, taskId);

            // Only the append is locked; the choice of file above runs outside the lock.
            lock (_locker)
            {
                try
                {
                    // Write failures are swallowed so logging never interrupts a conversion.
                    File.AppendAllLines(_lastLogPath, new[] { logLine }, Encoding.UTF8);
                }
                catch (Exception)
                { }
            }
        }

        private static long GetFileLength(string fileName)
        {
            return new FileInfo(fileName).Length;
        }

        /// <summary>
        /// Проверить директорию журнала конвертера
        /// </summary>
        public bool CheckLogDirectory()
        {
            // Uses the directory given to Init; before Init it is null.
            return PathHelper.CheckDirectory(_logDir, false);
        }
    }
}
