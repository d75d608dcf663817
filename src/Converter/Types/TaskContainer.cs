using System.Xml.Serialization;

namespace Briraria.Platform.Converter.Types;

/// <summary>
/// A conversion task: read from a task file's XML, or bound from a request's JSON.
/// </summary>
[XmlRoot("TaskContainer")]
public class TaskContainer
{
    public TaskInput Input { get; set; }

    public TaskOutput Output { get; set; }
}

public class TaskInput
{
    public string InputFile { get; set; }
}

public class TaskOutput
{
    public string OutputPdfFile { get; set; }
}
