/*
 * Holds the outcome of one conversion: paths, input size, success flag, message and error status.
 * It is a struct, so every read of a converter's Info yields a separate copy.
 */
using Briraria.Platform.Converter.Module.Types;
using IO = System.IO;

namespace Briraria.Platform.Converter.Module.Converters
{
    public class ConvertEventArg : System.EventArgs
    {
        public ConvertInfo info;

        /// <summary>
        /// Takes a snapshot of the result, so later changes to the converter's result do not appear
        /// in info.
        /// </summary>
        public ConvertEventArg(IConverter conv)
        {
            info = conv.Info;
        }
    }

    public struct ConvertInfo
    {
        public long sizeFile;
        public string outputFile;
        public string inputFile;
        public bool success;
        public string message;
        public StatusError statusError;

        public ConvertInfo(string input, string output) : this(input, output, false, string.Empty)
        {
        }

        public ConvertInfo(string input, string output, bool success, string message)
        {
            statusError = StatusError.None;
            inputFile = input; outputFile = output;
            this.success = success;
            this.message = message;

            // sizeFile is -1 when the input length cannot be read, for example when the file does
            // not exist.
            try
            {
                sizeFile = new IO.FileInfo(inputFile).Length;
            }
            catch
            {
                sizeFile = -1;
            }

        }
    }
}
