/*
 * Host startup for the converter module. ConfigureServices fills the process-wide Settings.Current
 * from the Briraria configuration section, initialises it, and registers the converter services
 * and session support. GetTypeCollection lists the daemon types the host can run. Configure then
 * stores the built service provider in Settings, so Settings.ServiceProvider stays unset until
 * Configure has run.
 */
using Briraria.Platform.Converter.Daemons.Module;
using Briraria.Platform.Converter.Module.Types;
using Briraria.Platform.Daemon;
using Briraria.Platform.Daemon.Enums;
using Briraria.Platform.Daemon.Types;
using Briraria.Platform.Host.Module;
using Briraria.Platform.Settings.Converter;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Briraria.Platform.Converter.Module
{
    public class Startup : DaemonRegistrator
    {
        private IConfiguration _configuration { get; }

        public Startup(IConfiguration configuration)
        {
            _configuration = configuration;
            StartupLogger.Logger.LogInformation("Конструктор {startup}", typeof(Startup).FullName);
        }

        public override void ConfigureServices(IServiceCollection services)
        {
            base.ConfigureServices(services);
            // ConverterFormat reads Settings.Current on every access, so this singleton reflects
            // later changes to AllSupportedFormat.
            services.AddSingleton<ConverterFormat>();
            // All four values come from the Briraria configuration section; a missing key yields
            // null.
            Settings.Current.BaseVarDirPath = _configuration.GetValue<string>("Briraria:BaseVarDirPath");
            Settings.Current.AppBindingName = _configuration.GetValue<string>("Briraria:AppName");
            Settings.Current.AppBindingType = _configuration.GetValue<string>("Briraria:AppBindingType");
            Settings.Current.AppBindingPort = _configuration.GetValue<string>("Briraria:AppBindingPort");

            // For example, AppName "Conv" on machine "SRV1" gives "Conv (SRV1)"; with AppName
            // missing, the null concatenates as empty and gives " (SRV1)".
            Settings.Current.InstanceName = _configuration.GetValue<string>("Briraria:AppName") + " (" + Environment.MachineName + ")";

            // Init sets WorkDir to an empty string, so Settings.Validate throws until WorkDir is
            // assigned elsewhere; the binding values set above are kept.
            Settings.Current.Init();

            services.ConfigureConverterServices();

            services.AddSession();
        }

        /// <summary>
        /// Получить коллекцию типов
        /// </summary>
        public override IEnumerable<TypeInfo> GetTypeCollection()
        {
            // Four daemon types, all multi-instance per Instance and configured as modules; only
            // the conversion daemon declares a configuration type, ConverterCfg.
            return new TypeInfo[]
                {
                    //Типы
                    new TypeInfo (typeof (ConverterFileService), "Конвертер", "Конвертация", MultiInstanceType.Instance,
                        DaemonKindType.Daemon, DaemonConfigType.Module,  configType: typeof(ConverterCfg)),
                    new TypeInfo (typeof (ConverterCacheCleaner), "Конвертер", "Очистка кэша", MultiInstanceType.Instance,
                        DaemonKindType.Daemon, DaemonConfigType.Module),
                    new TypeInfo (typeof (ClearTmpFiles), "Конвертер", "Удаление временных файлов", MultiInstanceType.Instance,
                        DaemonKindType.Daemon, DaemonConfigType.Module),
                    new TypeInfo (typeof(ClearMarkedForRemove), "Конвертер", "Удаление обработанных файлов", MultiInstanceType.Instance,
                        DaemonKindType.Daemon, DaemonConfigType.Module),
                };
        }

        public override void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Lets code outside constructor injection resolve services through Settings.Current.
            Settings.Current.ServiceProvider = app.ApplicationServices;
            
            StartupLogger.Logger.LogInformation("Запуск {startup}", typeof(Startup).FullName);
        }
    }
}
