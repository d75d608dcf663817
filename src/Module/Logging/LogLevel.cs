/*
 * Sets up an internal three-level severity scale, visible only inside this assembly.
 */
namespace Briraria.Platform.Converter.Module.Logging;

internal enum LogLevel
{
    Info,
    Warning,
    Error
}
