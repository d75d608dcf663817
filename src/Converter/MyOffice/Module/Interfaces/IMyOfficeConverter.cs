using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.MyOffice.Module.Interfaces;

/// <summary>
/// Converts a MyOffice document to PDF; served by the MyOffice module when it is installed.
/// </summary>
public interface IMyOfficeConverter
{
    void Convert(string input, string output, bool overwrite);
}

/// <summary>
/// Converts a task whose input is a MyOffice document; served by the MyOffice module.
/// </summary>
public interface IMyOfficeTaskConverter
{
    void Convert(ILogger logger, TaskContainer task, bool overwrite, string pdfFormat, string pdfVersion);
}
