using System.Collections.Generic;

namespace Briraria.Platform.Module.Helpers
{
    /// <summary>
    /// Whether this instance's converter service is running, read from the pulse.txt it writes.
    /// </summary>
    public static class StatusServiceHelper
    {
        private static Briraria.Platform.Converter.Module.Types.Converter _converter;

        public static bool IsAlive => _converter?.IsAlive == true;

        public static void UpdateLifeInfo(string outputDir)
        {
            var converter = new Briraria.Platform.Converter.Module.Types.Converter { OutputDir = outputDir, LifeInfo = new Dictionary<string, string>() };
            converter.UpdateLifeInfo().GetAwaiter().GetResult();
            _converter = converter;
        }
    }
}
