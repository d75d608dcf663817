/*
 * Tracks converter instances through a pulse.txt heartbeat file in each instance's output
 * directory and picks the least-loaded live one. AddConverter reads a converter's pulse once and
 * records, as dif_date, the clock offset between this machine and that directory's file system.
 * GetBestConverter refreshes every pulse in parallel and returns the alive converter with the
 * smallest queue. Lines shaped "key (value)" fill LifeInfo, which IsAlive, Queue and Size read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Briraria.Platform.Converter.Module.Types
{
    public class ConvertersController
    {
        public List<Converter> Converters;

        public ConvertersController()
        {
            Converters = new List<Converter>();
        }

        /// <summary>
        /// With a null or empty outputDir, the converter is built but never added.
        /// </summary>
        public async Task AddConverter(string outputDir, bool iShared, string instanceName)
        {
            Dictionary<string, string> lifeInfo = new Dictionary<string, string>();
            var converter = new Converter { InstanceName = instanceName, OutputDir = outputDir, LifeInfo = lifeInfo, IsShared = iShared };
            if (!string.IsNullOrEmpty(outputDir))
            {
                await converter.UpdateLifeInfo();
                // For example, local time 12:00:05 and a file stamped 12:00:00 store five seconds
                // in ticks (50000000); if the probe fails, the offset is near zero.
                lifeInfo["dif_date"] = (DateTime.Now - converter.GetConverterServiceTime()).Ticks.ToString();
                Converters.Add(converter);
            }
        }

        public async Task<Converter> GetBestConverter()
        {
            // Every life info is refreshed before IsAlive reads it, and the alive list is taken
            // once, so Count, Min and FirstOrDefault see the same converters.
            await Task.WhenAll(this.Converters.Select(c => c.UpdateLifeInfo()));
            var aliveConverters = this.Converters.Where(c => c.IsAlive).ToList();

            if (aliveConverters.Count() == 0)
            {
                return null;
            }

            var minQueue = aliveConverters.Min(c => c.Queue);
            // On a tie, the first converter in list order wins.
            return aliveConverters.FirstOrDefault(c => c.Queue == minQueue);
        }
    }

    public class Converter
    {
        public Dictionary<string, string> LifeInfo;
        public bool IsShared;
        public string InstanceName;
        public string OutputDir;
        /// <summary>
        /// Captures a word key and everything between the first "(" and the last ")"; lines that do
        /// not match are ignored.
        /// </summary>
        private readonly static Regex _lifeInfoRegex = new Regex(@"^(\w+)\s*\((.+)\)$", RegexOptions.Compiled);

        /// <summary>
        /// A missing or unparsable date_ticks means not alive. Otherwise the pulse time is shifted
        /// by dif_date, and the converter is alive if that is under 60 seconds ago: a pulse at
        /// 11:59:30 shifted by 5 s, read at 12:00:00, is 25 s old and alive.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                string date_ticks;
                long date;
                if (!LifeInfo.TryGetValue("date_ticks", out date_ticks) || !long.TryParse(date_ticks, out date))
                {
                    return false;
                }
                string dif_date;
                if (!LifeInfo.TryGetValue("dif_date", out dif_date))
                {
                    dif_date = 0.ToString();
                }
                return (DateTime.Now - new DateTime(date).AddTicks(long.Parse(dif_date))).TotalSeconds < 60;
            }
        }

        /// <summary>
        /// The line "file_size (10)(20)(5)" stores "10)(20)(5", which splits into 10, 20 and 5, and
        /// the running sum returns 10, 30, 35.
        /// </summary>
        public IEnumerable<long> Size
        {
            get
            {
                string file_size;
                if (!LifeInfo.TryGetValue("file_size", out file_size))
                {
                    return new long[0];
                }
                var res = ParseArray(file_size, s => long.Parse(s)).ToList();
                for (var i = 1; i < res.Count; i++)
                    res[i] += res[i - 1];
                return res;
            }
        }

        /// <summary>
        /// A missing or unparsable file_queue counts as 0, so such a converter looks idle to
        /// GetBestConverter.
        /// </summary>
        public int Queue
        {
            get
            {
                string file_queue;
                int res;
                if (!LifeInfo.TryGetValue("file_queue", out file_queue) || !int.TryParse(file_queue, out res))
                {
                    return 0;
                }
                return res;
            }
        }

        private IEnumerable<T> ParseArray<T>(string value, Func<string, T> f)
        {
            return value.Split(new[] { ')', '(' }, StringSplitOptions.RemoveEmptyEntries).Select(f);
        }

        /// <summary>
        /// Creates and deletes a file with a new GUID name, to read the creation time stamped by
        /// the output directory's file system; any failure returns local time.
        /// </summary>
        public DateTime GetConverterServiceTime()
        {
            try
            {
                var fn = Path.Combine(OutputDir, Guid.NewGuid().ToString());
                File.Create(fn).Close();
                var res = new FileInfo(fn).CreationTime;
                File.Delete(fn);
                return res;
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Makes up to 16 read attempts 300 ms apart while reading throws. A missing file stops at
        /// once and leaves LifeInfo unchanged. Keys absent from the file, such as dif_date, keep
        /// their old values.
        /// </summary>
        public async Task UpdateLifeInfo()
        {
            const int count = 16;
            for (var i = 1; i <= count; i++)
            {
                try
                {
                    var fileName = Path.Combine(OutputDir, "pulse.txt");
                    if (!File.Exists(fileName))
                        break;
                    var srLines = new List<string>();
                    // FileShare.ReadWrite allows reading while the writer still holds the file
                    // open.
                    await using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using var sr = new StreamReader(stream);
                        string lineString;
                        while ((lineString = await sr.ReadLineAsync()) != null)
                            srLines.Add(lineString);
                    }
                    // Parsing starts only after the whole file is read, so a failed read leaves
                    // LifeInfo untouched.
                    foreach (var line in srLines)
                    {
                        var match = _lifeInfoRegex.Match(line);
                        if (match.Success)
                            LifeInfo[match.Groups[1].Value] = match.Groups[2].Value;
                    }
                    break;
                }
                catch (Exception)
                {
                    await Task.Delay(300);
                }
            }
        }
    }
}
