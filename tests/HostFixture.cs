/*
 * Starts the converter host once for the whole test collection and gives tests its HTTP client,
 * configuration, folders and sample documents to convert. InitializeAsync first writes the plain
 * samples and derives the office formats from them with soffice. It then picks a loopback port and
 * builds the host from command-line style settings for one local instance and three shared ones.
 * It starts the host and waits for the local instance's pulse.txt before any test runs.
 * DisposeAsync stops the host and deletes the temp root, static helpers run external programs and
 * poll conditions, and RecordingLogger keeps formatted log text for tests that wait on it.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Briraria.Platform.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Converter.Tests;

/// <summary>
/// The name "Host" ties every class marked [Collection("Host")] to one HostFixture instance, so the
/// host is built once and not per test class.
/// </summary>
[CollectionDefinition("Host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}

/// <summary>
/// The host stand-in, started once for all tests on a free loopback port, with its work folder
/// and three shared instances' folders under a temp folder; and sample documents of each kind.
/// </summary>
public class HostFixture : IAsyncLifetime
{
    /// <summary>
    /// A GUID in the folder name keeps each run's files apart, and every other path hangs off Root,
    /// so deleting Root in DisposeAsync removes all of them.
    /// </summary>
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "converter-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// BaseVarDirPath is set to Root/var below, and a settings test checks that
    /// Settings.Current.WorkDir equals this Converter subfolder.
    /// </summary>
    public string WorkDir => Path.Combine(Root, "var", "Converter");
    public string Samples => Path.Combine(Root, "samples");
    public WebApplication App { get; private set; }
    public HttpClient Http { get; private set; }

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Samples);
        MakeSamples();

        // Binding to port 0 makes the OS choose a free port; the listener is stopped at once so
        // the host can bind the same number.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // Each "--Section:Key=value" argument becomes a colon-separated configuration key, which
        // is why tests can later read and overwrite values such as
        // Briraria:ConverterCfg:converter1:Updated.
        var args = new List<string>
        {
            "--Briraria:BaseVarDirPath=" + Path.Combine(Root, "var"),
            "--Briraria:AppName=converter",
            "--Briraria:AppBindingPort=" + port,
            "--Briraria:VirtualHost:Id=1",
            "--Briraria:VirtualHost:Name=main",
            "--Briraria:VirtualHost:Instance=converter1",
            "--Logging:LogLevel:Default=Warning"
        };
        // converter1 is the instance named in VirtualHost:Instance, not shared and with no share,
        // while each shared instance gets Root/<name> as its share, the folder where tests write
        // pulse files.
        AddInstance(args, "converter1", false, null);
        foreach (var shared in new[] { "shared1", "shared2", "shared3" })
            AddInstance(args, shared, true, Path.Combine(Root, shared));

        App = ConverterHost.Build(args.ToArray());
        await App.StartAsync();
        // The trailing slash matters: relative paths such as "GetStatusService" then resolve under
        // /Converter/ instead of replacing its last segment.
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/Converter/") };
        // Waiting for the local pulse.txt in WorkDir/output, up to Poll's default 60 seconds,
        // means tests only start once the service is running its passes.
        await Poll(() => File.Exists(Path.Combine(WorkDir, "output", "pulse.txt")), "pulse.txt written");
    }

    private static void AddInstance(List<string> args, string name, bool shared, string share)
    {
        // UseSmb:Enabled is true exactly when a share path is given; for a null share the
        // SharePath argument ends in "=" with an empty value. Updated=1 is the baseline that the
        // settings test changes to get settings reapplied.
        var prefix = $"--Briraria:ConverterCfg:{name}:";
        args.AddRange(new[]
        {
            prefix + "InstanceName=" + name, prefix + "InstanceDisplayName=" + name, prefix + "IsShared=" + shared,
            prefix + "UseSmb:Enabled=" + (share != null), prefix + "UseSmb:SharePath=" + share, prefix + "CountProcesses=2",
            prefix + "MaxCacheSize=10", prefix + "LogSize=10", prefix + "KeepLogDays=30", prefix + "KillProcessTimer=300",
            prefix + "PdfFormat=Pdf", prefix + "PdfTaskFormat=Pdf", prefix + "PdfVersion=Default", prefix + "UseDocAPIForMyOfficeWord=true",
            prefix + "UseDocAPIForMyOfficeExcel=true", prefix + "ConvertMyOfficeWord=true", prefix + "ConvertMyOfficeExcel=true",
            prefix + "Updated=1"
        });
    }

    public async Task DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
        // Only IOException is swallowed, so a file still held open does not fail teardown; other
        // exceptions still surface.
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }

    /// <summary>
    /// sample.* of every kind, each holding the text "Sample text" (the image: a 40 x 20 picture).
    /// </summary>
    private void MakeSamples()
    {
        File.WriteAllText(Path.Combine(Samples, "sample.txt"), "Sample text\n");
        File.WriteAllText(Path.Combine(Samples, "sample.html"), "<html><body><p>Sample text</p></body></html>");
        // One cell holding the sample text, used as the source for the .xlsx sample.
        File.WriteAllText(Path.Combine(Samples, "sample.csv"), "Sample text\n");
        // A flat XML presentation with one text frame, used as the source for the .pptx sample.
        File.WriteAllText(Path.Combine(Samples, "sample.fodp"),
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" " +
            "xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" " +
            "xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\" office:version=\"1.2\" " +
            "office:mimetype=\"application/vnd.oasis.opendocument.presentation\"><office:body><office:presentation><draw:page draw:name=\"p1\">" +
            "<draw:frame svg:x=\"2cm\" svg:y=\"2cm\" svg:width=\"10cm\" svg:height=\"3cm\"><draw:text-box><text:p>Sample text</text:p>" +
            "</draw:text-box></draw:frame></draw:page></office:presentation></office:body></office:document>");
        // soffice keeps the base name when converting, so these calls add sample.docx, sample.rtf,
        // sample.xlsx and sample.pptx to Samples.
        Soffice("docx", "sample.txt");
        Soffice("rtf", "sample.txt");
        Soffice("xlsx", "sample.csv");
        Soffice("pptx", "sample.fodp");

        using var bitmap = new SkiaSharp.SKBitmap(40, 20);
        bitmap.Erase(SkiaSharp.SKColors.Red);
        using var png = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(Path.Combine(Samples, "sample.png"), png.ToArray());
    }

    private void Soffice(string format, string file)
    {
        // A profile folder under Root, passed as a file URI as -env:UserInstallation expects,
        // keeps soffice from using the user's default profile.
        Run("soffice", "--headless", "-env:UserInstallation=" + new Uri(Path.Combine(Root, "profile")).AbsoluteUri,
            "--convert-to", format, "--outdir", Samples, Path.Combine(Samples, file));
    }

    /// <summary>
    /// A sample copied to the given folder under the given name.
    /// </summary>
    public string Sample(string extension, string folder, string name = null)
    {
        Directory.CreateDirectory(folder);
        // The source is always Samples/sample plus extension, so extension must include its
        // leading dot; overwrite is on so repeated calls replace the copy.
        var path = Path.Combine(folder, name ?? "sample" + extension);
        File.Copy(Path.Combine(Samples, "sample" + extension), path, true);
        return path;
    }

    /// <summary>
    /// A sample .docx or .xlsx whose docProps/app.xml names MyOffice as the program that made it.
    /// </summary>
    public string MyOfficeSample(string extension, string folder, string name)
    {
        var path = Sample(extension, folder, name);
        // ZipArchive allows two entries with the same name, so the old app.xml is deleted before a
        // new one is created.
        using var zip = System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Update);
        zip.GetEntry("docProps/app.xml")?.Delete();
        // The writer is declared after the archive, so it is disposed first and its text is
        // flushed into the entry before the archive is saved.
        using var writer = new StreamWriter(zip.CreateEntry("docProps/app.xml").Open());
        writer.Write("<?xml version=\"1.0\"?><Properties><Application>MyOffice</Application></Properties>");
        return path;
    }

    public static string Run(string command, params string[] args)
    {
        // Only standard output is returned and the exit code is not checked, so a command that
        // fails yields whatever it printed.
        var start = new ProcessStartInfo(command) { RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each argument as one item, so paths with spaces need no quoting.
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    /// <summary>
    /// The "-" output name makes pdftotext write the text to standard output, which Run returns.
    /// </summary>
    public static string PdfText(string pdf) => Run("pdftotext", pdf, "-");

    public static string PdfInfo(string pdf) => Run("pdfinfo", pdf);

    /// <summary>
    /// Waits, for at most the given seconds, until the condition holds.
    /// </summary>
    public static async Task Poll(Func<bool> condition, string what, int seconds = 60)
    {
        // The condition is checked before any delay, so one already true returns at once;
        // otherwise it is retried every 200 ms, about 300 tries for 60 seconds.
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds)
                throw new TimeoutException("Timed out waiting for: " + what);
            await Task.Delay(200);
        }
    }
}

/// <summary>
/// Keeps what is logged, so a test can wait for a daemon's pass to end.
/// </summary>
public class RecordingLogger : ILogger
{
    /// <summary>
    /// Guarded by a lock because log calls may come from background passes while a test reads the
    /// list.
    /// </summary>
    private readonly List<string> _messages = new List<string>();

    public bool Logged(string part)
    {
        lock (_messages)
            return _messages.Any(m => m.Contains(part));
    }

    public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    /// <summary>
    /// Only the formatted message is kept; level, event id and the exception object are dropped.
    /// </summary>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        lock (_messages)
            _messages.Add(formatter(state, exception));
    }
}
