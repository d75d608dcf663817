/*
 * Empty marker interfaces, one per converter engine plus one for tasks; none declares any members.
 */
namespace Briraria.Platform.Converter.Interfaces.Converters;

// The engine converters that ConfigureConverterServices registers.

public interface IAsposeExcelConverter { }

public interface IAsposeHtmlConverter { }

public interface IAsposeImageConverter { }

public interface IAsposeWordConverter { }

public interface IAsposePowerPointConverter { }

public interface ITaskConverters { }
