// Stand-in for the platform host: loads the converter module's Startup, serves its controller on
// 127.0.0.1 and runs each daemon type it lists as one instance on the configured virtual host.
using Briraria.Platform.AppSettings;
using Briraria.Platform.Converter.Module;
using Briraria.Platform.Converter.MyOffice.Module;
using Briraria.Platform.Converter.MyOffice.Module.Interfaces;
using Briraria.Platform.Daemon.Types;
using Briraria.Platform.Host.Module;
using Briraria.Platform.Logging.Extensions;

Briraria.Platform.Host.ConverterHost.Build(args).Run();

namespace Briraria.Platform.Host
{
    public static class ConverterHost
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var configuration = builder.Configuration;
            builder.WebHost.UseUrls($"http://127.0.0.1:{configuration["Briraria:AppBindingPort"]}");

            StartupLogger.Logger = LoggerFactory.Create(logging => logging.AddConsole()).CreateLogger("Startup");

            builder.Services.AddDistributedMemoryCache();
            builder.Services.AddLogContext();
            builder.Services.AddAppSettings();
            // As the platform does when the MyOffice module is installed.
            builder.Services.AddSingleton<IMyOfficeConverter, MyOfficeConverter>();
            builder.Services.AddSingleton<IMyOfficeTaskConverter, MyOfficeTaskConverter>();

            var startup = new Startup(configuration);
            startup.ConfigureServices(builder.Services);

            var app = builder.Build();
            startup.Configure(app, app.Environment);
            app.UseSession();
            app.MapControllers();

            var virtHost = configuration.GetSection("Briraria:VirtualHost").Get<VirtHost>();
            var instanceName = configuration["Briraria:VirtualHost:Instance"];
            var loggerFactory = app.Services.GetRequiredService<ILoggerFactory>();
            app.Lifetime.ApplicationStarted.Register(() =>
            {
                foreach (var typeInfo in startup.GetTypeCollection())
                {
                    var daemon = (BaseDaemon)Activator.CreateInstance(typeInfo.Type);
                    var instance = new DaemonInstance { VirtHost = virtHost, VirtualInstance = new VirtualInstance { Name = instanceName } };
                    _ = Task.Run(() => daemon.RunAsync(instance, loggerFactory.CreateLogger(typeInfo.Type), app.Lifetime.ApplicationStopping));
                }
            });
            return app;
        }
    }
}
