namespace Briraria.Platform.Converter.Interfaces;

// The converter services that ConfigureConverterServices registers for the platform's other
// modules to resolve.

public interface IConverterService { }

public interface IExcelService { }

public interface IImageService { }

public interface IMarkupService { }

public interface IPdfService { }

public interface IWordService { }

public interface IAsposeConvertersService { }
