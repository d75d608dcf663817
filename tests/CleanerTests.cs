/*
 * Runs two cleanup daemons of the converter module against the shared host's work folder: the
 * cache cleaner and the temp-file cleaner. RunDaemon starts a daemon's RunAsync on a fresh
 * DaemonInstance with a RecordingLogger and cancels it once a predicate shows that one pass has
 * ended. The cache test shrinks Settings.Current.MaxCacheSize and fakes large, aged files through
 * file length and access times, then restores the setting and removes its folder. The "Host"
 * collection keeps these tests from running in parallel with the other tests that use the same
 * work folder.
 */
using Briraria.Platform.Converter.Daemons.Module;
using Briraria.Platform.Converter.Module;
using Briraria.Platform.Daemon.Types;
using Xunit;

namespace Converter.Tests;

[Collection("Host")]
public class CleanerTests
{
    /// <summary>
    /// Bytes in a megabyte; for example 425 * MB is 445,644,800 bytes.
    /// </summary>
    private const long MB = 1024 * 1024;
    private readonly HostFixture _host;
    private readonly string _output;

    public CleanerTests(HostFixture host)
    {
        _host = host;
        _output = Path.Combine(host.WorkDir, "output");
    }

    [Fact]
    public async Task The_cache_cleaner_trims_output_over_90_percent_oldest_access_first_below_60_percent_and_old_logs()
    {
        var settings = Settings.Current;
        var maxCacheSize = settings.MaxCacheSize;
        var cache = Path.Combine(_output, "cache");
        // A limit of 1 makes the thresholds small enough for a few sparse files; the sums in the
        // comments below read it as 1 GB.
        settings.MaxCacheSize = 1;
        try
        {
            // Sparse files: 850 MB in all is under 90% of 1 GB, so nothing goes.
            var oldest = Sparse(cache, "oldest", 425, 3);
            // Sparse pushes access back by its days plus 30: oldest 33 days, older 32 and old
            // below 31, which sets the order in which the cleaner is expected to remove them.
            var older = Sparse(cache, "older", 425, 2);
            await RunCacheCleaner();
            Assert.True(File.Exists(oldest) && File.Exists(older));

            // 1.2 GB: the two least recently accessed go, which leaves 400 MB, under 60%.
            var old = Sparse(cache, "old", 400, 1);
            // Aged sets the access time exactly the given days back: the 31-day logs are expected
            // to be gone and the 29-day load log kept, so the cut for logs lies between them.
            var oldLog = Aged(Path.Combine(_host.WorkDir, "log", "old.txt"), 31);
            var oldLoad = Aged(Path.Combine(_host.WorkDir, "log", "load", "old.txt"), 31);
            var newLoad = Aged(Path.Combine(_host.WorkDir, "log", "load", "new.txt"), 29);
            await RunCacheCleaner();

            Assert.False(File.Exists(oldest) || File.Exists(older));
            Assert.True(File.Exists(old));
            Assert.False(File.Exists(oldLog) || File.Exists(oldLoad));
            Assert.True(File.Exists(newLoad));
        }
        finally
        {
            // Restored because Settings.Current is shared by the other tests of the collection.
            settings.MaxCacheSize = maxCacheSize;
            Directory.Delete(cache, true);
        }
    }

    [Fact]
    public async Task The_temp_cleaner_deletes_tmp_files_under_output_only_between_23_59_and_06_00()
    {
        var tmp = Path.Combine(_output, "tmp", "a.tmp");
        Directory.CreateDirectory(Path.GetDirectoryName(tmp));
        File.WriteAllText(tmp, "x");
        var now = DateTime.Now.TimeOfDay;
        // The window wraps midnight, so the check is an or: 23:59:30 and 03:00 are inside, while
        // 06:00 and 12:00 are not.
        var insideWindow = now >= new TimeSpan(23, 59, 0) || now < new TimeSpan(6, 0, 0);

        var logger = new RecordingLogger();
        // Outside the window no closing log line is expected, so the pass counts as ended once the
        // daemon shows the start-of-cycle info message.
        await RunDaemon(new ClearTmpFiles(), logger, daemon => logger.Logged("ClearTmpFiles. Завершение")
            || !insideWindow && daemon.InfoMessage == Briraria.Platform.Converter.Module.Localization.ConverterModuleLocalization.TemplateFilesStartCycle);

        // Outside the window the file must survive; inside it the file must be gone.
        Assert.Equal(!insideWindow, File.Exists(tmp));
    }

    private static async Task RunCacheCleaner()
    {
        var logger = new RecordingLogger();
        // The test treats a logged mention of the log/load path as the end of a pass; Path.Combine
        // uses the platform's separator, so the text matches on each system.
        await RunDaemon(new ConverterCacheCleaner(), logger, _ => logger.Logged(Path.Combine("log", "load")));
    }

    /// <summary>
    /// Runs the daemon as the host does, until its pass is seen to end, then stops it.
    /// </summary>
    private static async Task RunDaemon(BaseDaemon daemon, RecordingLogger logger, Func<DaemonInstance, bool> passEnded)
    {
        using var stop = new CancellationTokenSource();
        var instance = new DaemonInstance { VirtHost = new VirtHost { Name = "main" }, VirtualInstance = new VirtualInstance { Name = "converter1" } };
        // BaseDaemon.RunAsync links its own token to stop.Token, so cancelling stop ends WaitAsync
        // and CheckCancel inside the daemon.
        var run = Task.Run(() => daemon.RunAsync(instance, logger, stop.Token));
        try
        {
            await HostFixture.Poll(() => passEnded(instance), daemon.GetType().Name + " pass", 30);
        }
        finally
        {
            // Cancelled in finally, so a pass that times out in Poll still stops the daemon;
            // RunAsync catches the resulting cancellation, so awaiting run does not throw for it.
            stop.Cancel();
            await run;
        }
    }

    private static string Sparse(string folder, string name, long megabytes, int daysSinceAccess)
    {
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, name);
        // SetLength gives the file its full length without the test writing the bytes, so hundreds
        // of megabytes cost little time.
        using (var stream = File.Create(path))
            stream.SetLength(megabytes * MB);
        // Example: a daysSinceAccess of 3 gives an access time 33 days back.
        File.SetLastAccessTime(path, DateTime.Now.AddDays(-daysSinceAccess - 30));
        return path;
    }

    private static string Aged(string path, int daysSinceAccess)
    {
        // WriteAllText creates no folders, so log and log/load must already exist in the work
        // folder.
        File.WriteAllText(path, "log");
        File.SetLastAccessTime(path, DateTime.Now.AddDays(-daysSinceAccess));
        return path;
    }
}
