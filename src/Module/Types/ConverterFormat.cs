/*
 * Exposes the shared supported-format string as an injectable service.
 */
namespace Briraria.Platform.Converter.Module.Types
{
    public class ConverterFormat
    {
        public string SupportedFormat
        {
            get {
                return Settings.Current.AllSupportedFormat;
            }
        }
    }
}
