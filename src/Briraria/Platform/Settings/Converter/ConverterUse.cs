/*
 * Pairs a usage type with the name of a converter instance.
 */
namespace Briraria.Platform.Settings.Converter
{
    public class ConverterUse
    {
        public UsingType Type { get; init; }
        public string InstanceName { get; init; }
    }
}
