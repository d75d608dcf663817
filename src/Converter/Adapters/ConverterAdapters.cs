/*
 * Empty classes, each implementing one of the empty converter interfaces, so every interface has a
 * concrete type; none of them holds any conversion logic.
 */
using Briraria.Platform.Converter.Interfaces.Converters;

namespace Briraria.Platform.Converter.Adapters;

public class AsposeExcelConverterAdapter : IAsposeExcelConverter { }

public class AsposeHtmlConverterAdapter : IAsposeHtmlConverter { }

public class AsposeImageConverterAdapter : IAsposeImageConverter { }

public class AsposeWordConverterAdapter : IAsposeWordConverter { }

public class AsposePowerPointConverterAdapter : IAsposePowerPointConverter { }

public class TaskConverterAdapter : ITaskConverters { }
