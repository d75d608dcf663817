/*
 * Tests run against the shared host from HostFixture and cover the GetStatusService and
 * GetBestConverterInstace endpoints, the settings helper and Settings, heartbeat parsing on the
 * Converter type, and service registration. Several tests write pulse.txt files into shared
 * instances' output folders to set how old they are and how long their queue is. Others change the
 * live host configuration and restore it in finally so later tests see the original values. Test
 * parallelization is disabled for the assembly, so these changes do not overlap other tests.
 */
using System.Net;
using System.Net.Http.Json;
using Briraria.Platform.Converter.Interfaces;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Module;
using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Converter.Module.Types;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.Module.Helpers;
using Briraria.Platform.Settings.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Converter.Tests;

/// <summary>
/// xUnit injects the single HostFixture of the "Host" collection through the constructor.
/// </summary>
[Collection("Host")]
public class SettingsAndStatusTests
{
    private readonly HostFixture _host;

    public SettingsAndStatusTests(HostFixture host)
    {
        _host = host;
    }

    [Fact]
    public async Task GetStatusService_answers_200_while_the_service_writes_its_pulse()
    {
        var response = await _host.Http.GetAsync("GetStatusService");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public void A_pulse_older_than_a_minute_is_not_alive()
    {
        // A pulse two minutes old falls outside the one-minute window, so reading its folder must
        // leave IsAlive false.
        var output = WritePulse("stale", DateTime.Now.AddMinutes(-2), 0);

        StatusServiceHelper.UpdateLifeInfo(output);

        Assert.False(StatusServiceHelper.IsAlive);
    }

    [Fact]
    public async Task UseShared_gives_the_alive_shared_instance_with_the_shortest_queue_and_400_when_none_is_alive()
    {
        // shared1 is alive with queue 3 and shared2 alive with queue 1; shared3 has the shortest
        // queue but is five minutes stale, so shared2 must win.
        WritePulse("shared1", DateTime.Now, 3);
        WritePulse("shared2", DateTime.Now, 1);
        WritePulse("shared3", DateTime.Now.AddMinutes(-5), 0);

        // Type is sent as a number: 0 asks for a shared instance, 1 for the local one and 2 for a
        // named one, as the test names show.
        var best = await BestInstance(new { Type = 0 });

        Assert.Equal(HttpStatusCode.OK, best.StatusCode);
        Assert.Equal("shared2", await best.Content.ReadAsStringAsync());

        // With every shared pulse stale, no instance qualifies and the endpoint answers 400.
        WritePulse("shared1", DateTime.Now.AddMinutes(-5), 3);
        WritePulse("shared2", DateTime.Now.AddMinutes(-5), 1);
        Assert.Equal(HttpStatusCode.BadRequest, (await BestInstance(new { Type = 0 })).StatusCode);
    }

    [Fact]
    public async Task UseLocal_gives_this_hosts_instance_and_400_naming_pulse_txt_when_its_folder_has_none()
    {
        var local = await BestInstance(new { Type = 1 });
        Assert.Equal(HttpStatusCode.OK, local.StatusCode);
        Assert.Equal("converter1", await local.Content.ReadAsStringAsync());

        var configuration = _host.App.Configuration;
        // Pointing converter1 at a folder with no pulse.txt makes the local lookup fail with a
        // message naming the file.
        configuration["Briraria:ConverterCfg:converter1:UseSmb:Enabled"] = "true";
        configuration["Briraria:ConverterCfg:converter1:UseSmb:SharePath"] = Path.Combine(_host.Root, "empty");
        try
        {
            var missing = await BestInstance(new { Type = 1 });
            Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
            Assert.Contains("pulse.txt", await missing.Content.ReadAsStringAsync());
        }
        finally
        {
            // Disabling the share alone sends converter1 back to WorkDir, since GetOutputDir
            // ignores SharePath when Enabled is false.
            configuration["Briraria:ConverterCfg:converter1:UseSmb:Enabled"] = "false";
        }
    }

    [Fact]
    public async Task UseExact_gives_a_configured_instance_and_400_for_an_unknown_one()
    {
        var exact = await BestInstance(new { Type = 2, InstanceName = "shared3" });
        var unknown = await BestInstance(new { Type = 2, InstanceName = "nowhere" });

        Assert.Equal("shared3", await exact.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
    }

    [Fact]
    public async Task Settings_are_applied_on_the_next_pass_only_when_Updated_changes()
    {
        var configuration = _host.App.Configuration;
        var helper = new ConverterAppSettingsHelper();
        try
        {
            // Changing PdfTaskFormat while Updated is unchanged must not reconfigure: the call
            // returns false and Settings.Current keeps Pdf.
            configuration["Briraria:ConverterCfg:converter1:PdfTaskFormat"] = "PdfA1b";
            Assert.False(await helper.ReconfigConverterParams(NullLogger.Instance, "1", "1", "converter1", "main", 1));
            Assert.Equal(PdfFormat.Pdf, Settings.Current.PdfTaskFormat);

            // Raising Updated lets the host's own pass apply the new format, so the test polls
            // rather than calling the helper.
            configuration["Briraria:ConverterCfg:converter1:Updated"] = "2";
            await HostFixture.Poll(() => Settings.Current.PdfTaskFormat == PdfFormat.PdfA1b, "new settings applied");
        }
        finally
        {
            configuration["Briraria:ConverterCfg:converter1:PdfTaskFormat"] = "Pdf";
            // Updated moves on to 3 instead of back to 1, since only a change of value triggers
            // reapplying the restored format.
            configuration["Briraria:ConverterCfg:converter1:Updated"] = "3";
            await HostFixture.Poll(() => Settings.Current.PdfTaskFormat == PdfFormat.Pdf, "settings restored");
        }
    }

    [Fact]
    public async Task An_instance_works_in_its_share_when_it_uses_one_else_under_BaseVarDirPath()
    {
        var helper = new ConverterAppSettingsHelper();

        Assert.Equal(Path.Combine(_host.Root, "share", "output"),
            await helper.GetOutputDir(new UseSmb { Enabled = true, SharePath = Path.Combine(_host.Root, "share") }));
        Assert.Equal(Path.Combine(_host.WorkDir, "output"), await helper.GetOutputDir(new UseSmb { Enabled = false, SharePath = "/elsewhere" }));
        Assert.Equal(_host.WorkDir, Settings.Current.WorkDir);
    }

    [Fact]
    public void Validate_refuses_an_empty_work_folder_and_makes_the_work_folders()
    {
        var workDir = Path.Combine(_host.Root, "validate");

        // An empty WorkDir must throw; any exception type passes.
        Assert.ThrowsAny<Exception>(() => new Settings { WorkDir = "" }.Validate());
        new Settings { WorkDir = workDir }.Validate();

        foreach (var folder in new[] { "input", "output", "log", "log/load", "fonts", "temp", "input/Data", "output/Data" })
            Assert.True(Directory.Exists(Path.Combine(workDir, folder)), folder);
    }

    [Fact]
    public void A_heartbeat_is_alive_for_a_minute_after_its_time_shifted_by_the_clock_offset()
    {
        // Builds a Converter whose LifeInfo holds the heartbeat time in ticks, a clock offset in
        // ticks and the queue length as text.
        Briraria.Platform.Converter.Module.Types.Converter Life(DateTime date, TimeSpan offset, string queue) => new()
        {
            LifeInfo = new Dictionary<string, string>
            {
                ["date_ticks"] = date.Ticks.ToString(),
                ["dif_date"] = offset.Ticks.ToString(),
                ["file_queue"] = queue
            }
        };

        // 30 seconds old is alive and 90 seconds is not, but 90 seconds shifted by a 60-second
        // offset counts as 30 and is alive again.
        Assert.True(Life(DateTime.Now.AddSeconds(-30), TimeSpan.Zero, "3").IsAlive);
        Assert.False(Life(DateTime.Now.AddSeconds(-90), TimeSpan.Zero, "3").IsAlive);
        Assert.True(Life(DateTime.Now.AddSeconds(-90), TimeSpan.FromSeconds(60), "3").IsAlive);
        // Without the heartbeat keys the instance is not alive, and a queue that is not a number
        // reads as 0.
        Assert.False(new Briraria.Platform.Converter.Module.Types.Converter { LifeInfo = new Dictionary<string, string>() }.IsAlive);
        Assert.Equal(3, Life(DateTime.Now, TimeSpan.Zero, "3").Queue);
        Assert.Equal(0, Life(DateTime.Now, TimeSpan.Zero, "many").Queue);
    }

    [Fact]
    public void The_registered_services_resolve_and_SupportedFormat_lists_the_extensions()
    {
        // A scope is created so services registered as scoped can be resolved too.
        using var scope = _host.App.Services.CreateScope();
        var services = scope.ServiceProvider;

        foreach (var type in new[] { typeof(IConverterService), typeof(IExcelService), typeof(IImageService), typeof(IMarkupService),
                     typeof(IPdfService), typeof(IWordService), typeof(IAsposeConvertersService), typeof(IAsposeExcelConverter),
                     typeof(IAsposeHtmlConverter), typeof(IAsposeImageConverter), typeof(IAsposeWordConverter),
                     typeof(IAsposePowerPointConverter), typeof(ITaskConverters) })
            Assert.NotNull(services.GetService(type));

        // SupportedFormat is one comma-separated string of extensions with leading dots.
        var formats = services.GetRequiredService<ConverterFormat>().SupportedFormat.Split(',');
        Assert.Contains(".docx", formats);
        Assert.Contains(".tsk", formats);
    }

    private Task<HttpResponseMessage> BestInstance(object converterUse)
        => _host.Http.PostAsJsonAsync("GetBestConverterInstace", converterUse);

    private string WritePulse(string share, DateTime date, int queue)
    {
        var output = Path.Combine(_host.Root, share, "output");
        Directory.CreateDirectory(output);
        // Lines take the form key(value); date_ticks and file_queue carry the age and queue length
        // that the tests vary.
        File.WriteAllLines(Path.Combine(output, "pulse.txt"),
            new[] { $"date_ticks({date.Ticks})", $"date({date})", "file_size(0)", $"file_queue({queue})" });
        return output;
    }
}
