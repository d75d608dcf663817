/*
 * Holds the state common to all converters. The result lives in the protected struct _info, which
 * subclasses change field by field, while Info hands callers copies of it.
 */
using Briraria.Platform.Converter.Module.Types;
using Briraria.Platform.Converter.Types;
using IO = System.IO;

namespace Briraria.Platform.Converter.Module.Converters
{
    public abstract class ConverterBase : IConverter
    {
        protected TaskFactoryTypes _taskFactoryType;
        protected ConvertInfo _info;

        protected ConverterBase(string input, string output, TaskFactoryTypes taskFactoryType)
        {
            // The input file size is measured here, at construction time.
            _info = new ConvertInfo(input, output);
            _taskFactoryType = taskFactoryType;
        }

        public abstract void Convert(Microsoft.Extensions.Logging.ILogger logger);

        /// <summary>
        /// Returns null at this level.
        /// </summary>
        public string ConvertProcessName => null;

        public TaskFactoryTypes FactoryType => _taskFactoryType;

        public ConvertInfo Info => _info;
    }
}
