/*
 * Picks the name of the converter instance that should perform a conversion, according to the use
 * type in the request. In shared mode, every configured instance marked shared is registered with
 * a ConvertersController under its output folder, and the controller is asked for the best one. In
 * local mode, the instance of the current virtual host is resolved, and a pulse.txt file must be
 * present in its output folder. In exact mode, the configuration carrying the requested instance
 * name is looked up. A missing instance or an unrecognised use type throws an Exception with a
 * localized message.
 */
using Briraria.Platform.Converter.Module.Localization;
using Briraria.Platform.Converter.Module.Types;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.Settings.Converter;

namespace Briraria.Platform.Converter.Module.Helpers
{
    public static class BestConverterHelper
    {
        /// <summary>
        /// Получить наиболее подходящий инстанс конвертера с которым осуществлять преобразование.
        /// </summary>
        /// <param name="converterUse"></param>
        /// <returns></returns>
        public static async Task<string> GetBestConverterInstance(ConverterUse converterUse)
        {
            ConverterAppSettingsHelper appSettings = new ConverterAppSettingsHelper();
           
            ConvertersController convertersInfo = new ConvertersController();

            if (converterUse.Type == UsingType.UseShared)
            {
                var allConvertersCfg = await appSettings.GetListConverterCfgs();
                foreach (var cfg in allConvertersCfg.Where(d => d.Value.IsShared))
                {
                    // The folder depends only on the config's UseSmb flag, so shared instances
                    // with the same flag are registered with the same folder.
                    var folder = await appSettings.GetOutputDir(cfg.Value.UseSmb);
                    await convertersInfo.AddConverter(folder, cfg.Value.IsShared, cfg.Value.InstanceName);
                }

                Types.Converter outConv = await convertersInfo.GetBestConverter();

                // A null result means the controller found no usable instance among those
                // registered above.
                if (outConv == null)
                {
                    throw new Exception(ConverterModuleLocalization.NoWorkingConvInstAvailable);
                }

                return outConv.InstanceName;
            }
            else if (converterUse.Type == UsingType.UseLocal)
            {
                // The host description is used only to make the error message below more
                // informative.
                var (instance, hostInfo) = await appSettings.GetIsnVirtualHost();
                ConverterCfg converterCfg = await appSettings.GetConverterCfg(instance);

                if (converterCfg == null)
                {
                    throw new Exception(ConverterModuleLocalization.NoFoundLocalConverter + ". " + hostInfo + "; instance: " + instance);
                }
                var folderPath = await appSettings.GetOutputDir(converterCfg.UseSmb);

                // The only check that the local converter is alive is whether pulse.txt exists;
                // its content and age are not examined.
                var pulsePathInstance = Path.Combine(folderPath, "pulse.txt");
                if (!File.Exists(pulsePathInstance))
                {
                    throw new Exception(string.Format(ConverterModuleLocalization.NoFoundPulseTxt, pulsePathInstance, instance, converterCfg.InstanceDisplayName));
                }

                return converterCfg.InstanceName;
            }
            else if (converterUse.Type == UsingType.UseExact)
            {
                var allConverterCfgs = await appSettings.GetListConverterCfgs();
                // The null check below relies on FirstOrDefault producing an entry whose Value is
                // null when no instance name matches. When several entries match, the first one
                // wins.
                ConverterCfg converterCfg = allConverterCfgs.Where(d => d.Value.InstanceName == converterUse.InstanceName).FirstOrDefault().Value;

                if (converterCfg == null)
                {
                    throw new Exception(ConverterModuleLocalization.NoConverterExampleCheckSettings);
                }

                return converterCfg.InstanceName;
            }

            // Reached for any UsingType value other than the three handled above.
            throw new Exception(ConverterModuleLocalization.NoWorkingConverters);
        }
    }
}
