using Briraria.Platform.Converter.Module.Types;
using Microsoft.Extensions.Logging;
using System;

namespace Briraria.Platform.Converter.Module.Converters;

public interface IConverter
{
    /// <summary>
    /// Имя процесса, который будет запускать микросервис
    /// </summary>
    string ConvertProcessName { get; }

    /// <summary>
    /// Каким способом будут создавать процессы
    /// </summary>
    TaskFactoryTypes FactoryType { get; }

    /// <summary>
    /// Read after Convert; success and message decide the controller's response.
    /// </summary>
    ConvertInfo Info { get; }

    void Convert(ILogger Logger);
}
