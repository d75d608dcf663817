/*
 * Holds a process-wide queue of conversion jobs, split into priority levels, and runs them in the
 * background. Callers add jobs through AddForConvert, which files a converter under its priority
 * and signals an AutoResetEvent. A loop started in the constructor repeatedly takes the first job
 * from the lowest-numbered non-empty queue and hands it to one of two concurrency-limited task
 * factories, chosen by the converter's FactoryType. When all queues are empty, the loop waits on
 * the event. The list of queues is shared under locker, and StartConvert and FinishConvert are
 * raised around each conversion on the thread that runs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Briraria.Platform.Converter.Module.Converters;
using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Converter.Module.Localization;
using Briraria.Platform.Converter.Module.Logging;
using Briraria.Platform.Converter.Module.Types;
using Microsoft.Extensions.Logging;
using LogLevel = Briraria.Platform.Converter.Module.Logging.LogLevel;

namespace Briraria.Platform.Converter.Module.ConverterManager
{
    public class ConverterQueue: IDisposable
    {
        /// <summary>
        /// Возвращает единый экземпляр
        /// </summary>
        public static ConverterQueue Current
        {
            // Created lazily under _lockerSingletone on first access. After Dispose sets _current
            // to null, the next read creates a fresh instance with a new worker loop and new
            // schedulers.
            get { lock (_lockerSingletone) return _current ?? (_current = new ConverterQueue()); }
        }
        private static ConverterQueue _current;
        private static object _lockerSingletone = new object();

        /// <summary>
        /// Событие : завершения конвертации
        /// </summary>
        public EventHandler<ConvertEventArg>  FinishConvert;

        /// <summary>
        /// Событие : начало конвертации
        /// </summary>
        public EventHandler<ConvertEventArg>StartConvert;

        /// <summary>
        /// Static and optional: every use goes through ?., so with no logger assigned the debug
        /// messages are skipped, while worker-loop errors still go to LogManager.
        /// </summary>
        public static ILogger Logger;

        /// <summary>
        /// Конструктор
        /// </summary>
        protected ConverterQueue()
        {
            // Starts the dispatch loop on the thread pool; it keeps running until Dispose sets
            // _exitSignaled.
            Task.Run(() => Work());

            int countProcesses = 1;
            try
            {
                // If reading the setting throws, the catch sets the limit to 3; the initial value
                // 1 is always replaced by one branch or the other.
                countProcesses = Settings.Current.CountProcesses;
            }
            catch
            {
                countProcesses = 3;
            }

            // Each factory gets its own scheduler, with a limit of 1 for OneProcess converters and
            // countProcesses for ManyProcesses ones, so the two kinds don't compete for the same
            // slots.
            _oneTypeFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(1));
            _manyTypeFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(countProcesses));
        }

        private bool _exitSignaled;

        private TaskFactory _oneTypeFactory;
        private TaskFactory _manyTypeFactory;

        /// <summary>
        /// Обработка события "Конвертация окончена"
        /// </summary>
        /// <param name="conv"></param>
        private void onFinish(IConverter conv)
        {
            Logger?.LogDebug("ConverterQueue. private void onFinish(IConverter conv)");
            FinishConvert?.Invoke(this, new ConvertEventArg(conv));
        }

        /// <summary>
        /// Обработка события "Конвертация начата"
        /// </summary>
        /// <param name="conv"></param>
        private void onStart(IConverter conv)
        {
            Logger?.LogDebug("ConverterQueue. private void onStart(IConverter conv)");
            StartConvert?.Invoke(this, new ConvertEventArg(conv));
        }

        #region Очередь конвертации документов

        /// <summary>
        /// The list index is the priority, and index 0 is served first. The list only grows,
        /// through AddForConvert, and is emptied only by Dispose.
        /// </summary>
        private readonly List<Queue<IConverter>> priorTasks = new List<Queue<IConverter>>();
        /// <summary>
        /// An AutoResetEvent keeps a Set that arrives while the loop is not waiting, so a job added
        /// between the empty scan and WaitOne is not missed; each Set releases one wait.
        /// </summary>
        private EventWaitHandle wh = new AutoResetEvent(false);
        private object locker = new object();

        /// <summary>
        /// Проверяет наличие входного файла в очереди
        /// </summary>
        /// <param name="input">Входной файл</param>
        /// <param name="p">максимальный приоритет очереди для проверки</param>
        /// <returns></returns>
        public bool ContainsInput(string input, int p = -1)
        {
            lock (locker)
            {
                if(priorTasks.Count == 0)
                    return false;

                // A value of -1, or one past the last queue, means all levels. For example, with 3
                // queues, p = 5 becomes 2 and GetRange(0, 3) checks queues 0, 1 and 2. Only jobs
                // still waiting are checked; dequeued ones are no longer in the queues.
                if (p == -1 || p >= priorTasks.Count)
                    p = priorTasks.Count - 1;

                return
                    priorTasks.GetRange(0, p + 1).Any(
                        q => q.Any(
                            t => t.Info.inputFile == input));
            }
        }

        /// <summary>
        /// Получить длину всех очередей
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetLength()
        {
            // In an iterator the lock is taken when enumeration starts and held until it ends or
            // the enumerator is disposed, so a caller that pauses mid-enumeration blocks
            // AddForConvert and the worker loop.
            lock (locker)
            {
                foreach (var q in priorTasks)
                {
                    yield return q.Count;
                }
            }
        }

        /// <summary>
        /// Получить размер всех очередей
        /// </summary>
        /// <returns></returns>
        public IEnumerable<long> GetSize()
        {
            lock (locker)
            {
                foreach (var q in priorTasks)
                {
                    // Sums Info.sizeFile of the jobs waiting at each priority; an empty queue
                    // yields 0.
                    yield return q.Sum(t=> t.Info.sizeFile);
                }
            }
        }

        /// <summary>
        /// Полчить текущее количество выполняемых задач конвертации в очереди
        /// </summary>
        /// <returns></returns>
        public int GetQueueCurrent()
        {
            int i = 0;
            if (_manyTypeFactory.Scheduler != null)
            {
                // Reads the many-process scheduler's count of delegates queued or running, so
                // OneProcess jobs and jobs still waiting in priorTasks are not included.
                i = ((LimitedConcurrencyLevelTaskScheduler) (_manyTypeFactory.Scheduler))._delegatesQueuedOrRunning;
            }
            return i;
        }

        private IConverter GetConverter(string input, string output)
        {
            return ConverterHelper.GetConverter(input, output, Logger);
        }

        /// <summary>
        /// Добавляет задачу на конвертацию. В зависимости от входного и выходного файлов выбирается необходимый вид конвертера
        /// </summary>
        /// <param name="input">Входной файл</param>
        /// <param name="output">Выходной файл</param>
        /// <param name="prior">Приоритет</param>
        /// <returns></returns>
        public bool AddForConvert(string input, string output, int prior = 2)
        {
            // Returns false and queues nothing when ConverterHelper finds no converter for this
            // input/output pair.
            var conv = GetConverter(input, output);
            if (conv != null)
            {
                AddForConvert(conv, prior);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Добавляет конвертер на конвертацию
        /// </summary>
        /// <param name="conv">Конвертер</param>
        /// <param name="prior">Приоритет</param>
        protected void AddForConvert(IConverter conv, int prior = 2)
        {
            lock (locker)
            {
                // Creates any missing levels up to prior; for example, the first call with prior 2
                // adds queues 0, 1 and 2. A negative prior makes priorTasks[prior] throw
                // ArgumentOutOfRangeException.
                while (priorTasks.Count < prior + 1)
                {
                    priorTasks.Add(new Queue<IConverter>());
                }
                priorTasks[prior].Enqueue(conv);
            }
            // Signalled after the lock is released, so the woken loop can take locker at once.
            wh.Set();
        }

        /// <summary>
        /// Выполнение задачи конвертации
        /// </summary>
        /// <param name="conv">Конвертер</param>
        protected void Convert(IConverter conv)
        {
            // If conv.Convert throws, FinishConvert is not raised for this job, and the exception
            // stays with the task started in DoWork.
            onStart(conv);
            conv.Convert(Logger);
            onFinish(conv);
        }

        private async Task Work()
        {
            Logger?.LogDebug("ConverterQueue. private void Work()");
            while (!_exitSignaled)
            {
                try
                {
                    // The catch keeps the loop alive after an error in dequeuing or dispatch.
                    // Exceptions from the conversion itself are raised inside the factory tasks
                    // and do not reach it.
                    await DoWork();
                }
                catch (Exception ex)
                {
                    LogManager.Current.WriteToLog(LogLevel.Error, "ConverterQueue. " + ConverterModuleLocalization.ConverterError, ex.ToString());
                }
            }
        }

        private async Task DoWork()
        {
            IConverter convertItem = null;
            lock (locker)
            {
                // Scans from priority 0 upward and takes only one job per call, so a job added at
                // a higher priority is picked up on the next pass ahead of older lower-priority
                // ones.
                for (int p = 0; p < priorTasks.Count; p++)
                {
                    if (priorTasks[p].Count > 0)
                    {
                        Logger?.LogDebug("ConverterQueue. for (int p = 0; p < priorTasks.Count; p++) Count={priorTasksCount}", priorTasks.Count);
                        convertItem = priorTasks[p].Dequeue();
                        break;
                    }

                }
            }


            if (convertItem != null)
            {
                // StartNew is not awaited, so DoWork returns at once and the loop keeps draining
                // the queues while the schedulers hold jobs beyond their limits. A FactoryType
                // matching neither case leaves the job dequeued without being run.
                switch (convertItem.FactoryType)
                {
                    case TaskFactoryTypes.OneProcess:
                        _oneTypeFactory.StartNew(() => { Convert(convertItem); });
                        break;
                    case TaskFactoryTypes.ManyProcesses:
                        _manyTypeFactory.StartNew(() => { Convert(convertItem); });
                        break;
                }
                
            }
            else //больше нет задач - ждем сигнала
            {
                Logger?.LogDebug("ConverterQueue. Больше задач нет, ждем сигнала...");
                // Blocks until AddForConvert or SignalExit calls Set; the loop then rescans or
                // exits.
                wh.WaitOne();
            }
        }

        #endregion

        public void Dispose()
        {
            // Waiting jobs are discarded; jobs already handed to the factories are not affected.
            lock (locker)
            {
                priorTasks.Clear();
            }
            SignalExit();
            wh.Close();
            // Clearing the singleton lets Current build a new instance later.
            _current = null;
            wh = null;
        }

        void SignalExit()
        {
            // Set after the flag, so a loop blocked in WaitOne wakes and sees the flag on its next
            // check.
            _exitSignaled = true;
            wh.Set();
        }
    }
}
