/*
 * Tracks the files seen by the watcher in one process-wide concurrent map from path to size and
 * removal mark. Add records a path together with its size on disk. AddToRemove marks a path, and
 * marked entries stop counting toward GetCurrentSize and GetCurrentQueue at once.
 * ClearMarkedForRemove later drops marked paths whose files are gone, while Remove drops a path
 * outright.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

namespace Briraria.Platform.Converter.Module.FileWatcher
{
    class FileParams
    {
        public bool ToRemove { get; set; }
        public long Size { get; set; }
    }

    class FilesDictionary
    {
        /// <summary>
        /// Lazy singleton. The first access is locked, so two threads starting together get the
        /// same instance.
        /// </summary>
        private static FilesDictionary _current;

        private FilesDictionary()
        {
            _fileDictionary = new ConcurrentDictionary<string, FileParams>();
        }

        private ConcurrentDictionary<string, FileParams> _fileDictionary;

        private object _locker = new object();
        private static object _lockerSingletone = new object();

        public static FilesDictionary Current
        {
            get
            {
                // The check is double-checked: the outer test skips the lock once the instance
                // exists.
                if (_current == null)
                    lock (_lockerSingletone)
                        if (_current == null)
                            _current = new FilesDictionary();
                return _current;
            }
        }

        public bool FileIsContanedInDict(string path)
        {
            return _fileDictionary.ContainsKey(path);
        }

        public bool Add(string path)
        {
            var fileParams = new FileParams();
            // A duplicate path returns false and keeps the first entry. A new path whose file is
            // missing keeps a Size of 0.
            var result = _fileDictionary.TryAdd(path, fileParams);
            if (result && File.Exists(path))
                fileParams.Size = new FileInfo(path).Length;
            return result;
        }

        public void AddToRemove(string path)
        {
            if (_fileDictionary.TryGetValue(path, out var fileParams))
                fileParams.ToRemove = true;
        }

        public void ClearMarkedForRemove()
        {
            foreach (var key in _fileDictionary.Where(x => x.Value.ToRemove).Select(y => y.Key))
            {
                // Marked entries whose file still exists stay in the map and remain marked.
                // ConcurrentDictionary allows entries to be removed while it is being enumerated.
                if (!File.Exists(key))
                {
                    FileParams param;
                    _fileDictionary.TryRemove(key, out param);
                }
            }
        }

        public long GetCurrentSize()
        {
            // Example: a file a of 100 bytes and a file b of 50 bytes, with b marked, give 100
            // here and 1 from GetCurrentQueue.
            return _fileDictionary.Where(x => !x.Value.ToRemove).Sum(x => x.Value.Size);
        }

        public int GetCurrentQueue()
        {
            return _fileDictionary.Where(x => !x.Value.ToRemove).Count();
        }

        internal void Remove(string file)
        {
            FileParams param;
            _fileDictionary.TryRemove(file, out param);
        }
    }
}
