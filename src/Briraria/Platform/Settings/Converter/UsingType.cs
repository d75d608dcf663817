/*
 * Declares three choices, UseShared, UseLocal and UseExact, with no further members.
 */
namespace Briraria.Platform.Settings.Converter;

public enum UsingType
{
    UseShared,
    UseLocal,
    UseExact
}
