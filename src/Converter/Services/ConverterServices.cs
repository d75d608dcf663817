/*
 * Empty service classes, each implementing one of the converter service interfaces, with no state
 * or methods of their own.
 */
using Briraria.Platform.Converter.Interfaces;

namespace Briraria.Platform.Converter.Services;

public class ConverterService : IConverterService { }

public class ExcelService : IExcelService { }

public class ImageService : IImageService { }

public class MarkupService : IMarkupService { }

public class PdfService : IPdfService { }

public class WordService : IWordService { }

public class AsposeConvertersService : IAsposeConvertersService { }
