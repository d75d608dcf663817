using Briraria.Platform.Converter.Module.Localization;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.Settings.Abstractions;
using Briraria.Platform.Settings.Converter;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Module.Helpers;

/// <summary>
/// Reads the converter instances' settings from the platform's app-settings store and applies
/// this instance's to Settings.Current.
/// </summary>
public class ConverterAppSettingsHelper
{
    /// <summary>
    /// The Updated stamp of the settings applied last; null until settings are applied.
    /// </summary>
    private static long? _appliedUpdated;
    private static string _instanceName;
    private static string _virtHostInfo;

    /// <summary>
    /// Applies the instance's settings when they changed since the last call (or were never
    /// applied) and returns true; returns false when nothing changed.
    /// </summary>
    public async Task<bool> ReconfigConverterParams(ILogger logger, string virtHostId, string storageHostId, string instanceName,
        string virtHostName, long userId)
    {
        _instanceName = instanceName;
        _virtHostInfo = $"virtual host: {virtHostName} ({virtHostId})";

        var cfg = await GetConverterCfg(instanceName, userId)
            ?? throw new Exception(ConverterModuleLocalization.NoFoundLocalConverter + ". " + _virtHostInfo + "; instance: " + instanceName);
        if (_appliedUpdated == cfg.Updated)
            return false;

        var settings = Settings.Current;
        settings.WorkDir = GetWorkDir(cfg.UseSmb);
        settings.PdfFormat = Parse<PdfFormat>(cfg.PdfFormat);
        settings.PdfTaskFormat = Parse<PdfFormat>(cfg.PdfTaskFormat);
        settings.PdfVersion = Parse<PdfVersion>(cfg.PdfVersion);
        settings.CountProcesses = (int)cfg.CountProcesses;
        settings.KillProcessTimer = TimeSpan.FromSeconds(cfg.KillProcessTimer);
        settings.PdfExportOptimize = (int)cfg.PdfExportOptimize;
        settings.UseMemoryOptimization = cfg.UseMemoryOptimization;
        settings.UseTempFolderForMemory = cfg.UseTempFolderForMemory;
        settings.LogSize = cfg.LogSize;
        settings.KeepLogDays = cfg.KeepLogDays;
        settings.MaxCacheSize = cfg.MaxCacheSize;
        settings.UseDocAPIForMyOfficeWord = cfg.UseDocAPIForMyOfficeWord;
        settings.UseDocAPIForMyOfficeExcel = cfg.UseDocAPIForMyOfficeExcel;
        settings.ConvertMyOfficeWord = cfg.ConvertMyOfficeWord;
        settings.ConvertMyOfficeExcel = cfg.ConvertMyOfficeExcel;

        var formats = string.IsNullOrEmpty(cfg.SupportedFormat)
            ? SupportedFormat.Default()
            : System.Text.Json.JsonSerializer.Deserialize<SupportedFormat>(cfg.SupportedFormat);
        settings.WordExt = formats.WordExt;
        settings.TextExt = formats.TextExt;
        settings.ExcelExt = formats.ExcelExt;
        settings.PowerPointExt = formats.PowerPointExt;
        settings.ImageExt = formats.ImageExt;
        settings.HtmlExt = formats.HtmlExt;
        settings.TaskExt = formats.TaskExt;
        settings.AllSupportedFormat = string.Join(",", new[] { formats.WordExt, formats.TextExt, formats.ExcelExt,
            formats.PowerPointExt, formats.ImageExt, formats.HtmlExt, formats.TaskExt }.SelectMany(ext => ext));

        settings.Validate();
        _appliedUpdated = cfg.Updated;
        logger.LogInformation("Конвертер. Применены настройки экземпляра {instance}, рабочая директория: {workDir}", instanceName, settings.WorkDir);
        return true;
    }

    /// <summary>
    /// The settings of every converter instance, keyed by instance.
    /// </summary>
    public async Task<Dictionary<string, ConverterCfg>> GetListConverterCfgs(long? userId = null)
    {
        Dictionary<string, ConverterCfg> cfgs = null;
        await DBHelper.InContext(async (context, appSettings) => cfgs = await appSettings.GetAllAsync<ConverterCfg>(context), userId);
        return cfgs;
    }

    public async Task<ConverterCfg> GetConverterCfg(string instance, long? userId = null)
    {
        var cfgs = await GetListConverterCfgs(userId);
        return instance != null && cfgs.TryGetValue(instance, out var cfg) ? cfg : null;
    }

    public Task<string> GetOutputDir(UseSmb useSmb)
    {
        return Task.FromResult(new Settings { WorkDir = GetWorkDir(useSmb) }.OutputDir);
    }

    /// <summary>
    /// The converter instance of this virtual host, and a text naming the host.
    /// </summary>
    public Task<(string instance, string hostInfo)> GetIsnVirtualHost()
    {
        return Task.FromResult((_instanceName, _virtHostInfo));
    }

    /// <summary>
    /// An instance works in its network share when it uses one, else under BaseVarDirPath.
    /// </summary>
    private static string GetWorkDir(UseSmb useSmb)
    {
        return Path.GetFullPath(useSmb?.Enabled == true ? useSmb.SharePath : Path.Combine(Settings.Current.BaseVarDirPath, "Converter"));
    }

    private static T Parse<T>(string name) where T : struct, Enum
    {
        return Enum.TryParse(name, true, out T value) ? value : default;
    }
}
