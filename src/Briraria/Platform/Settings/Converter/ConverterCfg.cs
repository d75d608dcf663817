/*
 * Holds one converter instance's configuration as init-only properties, so values are fixed once
 * the object is built. The properties cover sharing and naming, cache and log limits, SMB use,
 * process count and kill timer, PDF export options, handling of Word and Excel formats, memory
 * options and an Updated counter.
 */
using Briraria.Platform.Settings.Abstractions;

namespace Briraria.Platform.Settings.Converter
{
    public class ConverterCfg
    {
        public bool IsShared { get; init; }
        public string Name { get; init; }
        public string InstanceName { get; init; }
        public string InstanceDisplayName { get; init; }
        public long MaxCacheSize { get; init; }
        public UseSmb UseSmb { get; init; }
        public long CountProcesses { get; init; }
        public bool UseDocAPIForMyOfficeWord { get; init; }
        public bool UseDocAPIForMyOfficeExcel { get; init; }
        public bool ConvertMyOfficeWord { get; init; }
        public bool ConvertMyOfficeExcel { get; init; }
        public string SupportedFormat { get; init; }
        public long LogSize { get; init; }
        public string PdfFormat { get; init; }
        public string PdfTaskFormat { get; init; }
        public string PdfVersion { get; init; }
        public long PdfExportOptimize { get; init; }
        public long KeepLogDays { get; init; }
        public long KillProcessTimer { get; init; }
        public bool UseMemoryOptimization { get; init; }
        public bool UseTempFolderForMemory { get; init; }
        public long Updated { get; init; }
    }
}
