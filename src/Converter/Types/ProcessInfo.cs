namespace Briraria.Platform.Converter.Types;

/// <summary>
/// One process of a task file, with its arguments and whether it succeeded.
/// </summary>
public class ProcessInfo
{
    public string FileName { get; set; }

    public string Duration { get; set; }

    public ProcessArgument[] Arguments { get; set; }

    public bool Success { get; set; }
}

public class ProcessArgument
{
    public string Text { get; set; }

    public ArgumentType argType { get; set; }
}

/// <summary>
/// Parsed by name from the argumentType attribute, so the members stay lower-case.
/// </summary>
public enum ArgumentType
{
    text,
    input,
    attach,
    output,
    ignore,
    clear
}
