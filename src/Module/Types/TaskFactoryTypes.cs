/*
 * Supplies the values for IConverter.FactoryType: OneProcess or ManyProcesses.
 */
namespace Briraria.Platform.Converter.Module.Types;

public enum TaskFactoryTypes
{
    OneProcess,
    ManyProcesses
}
