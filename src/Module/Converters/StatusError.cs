using System;
using System.Text.Unicode;

namespace Briraria.Platform.Converter.Module.Converters;

public enum StatusError
{
    None,
    Overload
}
