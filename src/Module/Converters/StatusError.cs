/*
 * Defines two values, None and Overload, in the converters namespace.
 */
using System;

namespace Briraria.Platform.Converter.Module.Converters;

public enum StatusError
{
    None,
    Overload
}
