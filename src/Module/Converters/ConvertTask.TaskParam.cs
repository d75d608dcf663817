/*
 * Builds the task for the process at _index. It takes that process's first input and first output
 * arguments and throws a localized error naming the process when either is missing. Each argument
 * goes through NormalizeArgument before both are wrapped in a TaskContainer.
 */
using System;
using System.Linq;
using Briraria.Platform.Converter.Module.Localization;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Module.Converters
{
    public partial class ConvertTask
    {
        /// <summary>
        /// The task of the current process: its input argument converted to its output argument,
        /// both in the Data folders.
        /// </summary>
        private TaskContainer GetTaskParam()
        {
            var processInfo = _processInfos[_index];
            // When several arguments share a type, only the first one is used.
            var input = processInfo.Arguments.FirstOrDefault(x => x.argType == ArgumentType.input);
            var output = processInfo.Arguments.FirstOrDefault(x => x.argType == ArgumentType.output);
            if (input == null || output == null)
            {
                throw new Exception(string.Format(ConverterModuleLocalization.SpecifyArgsForTaskType, processInfo.FileName));
            }

            return new TaskContainer
            {
                Input = new TaskInput { InputFile = NormalizeArgument(input) },
                Output = new TaskOutput { OutputPdfFile = NormalizeArgument(output) }
            };
        }
    }
}
