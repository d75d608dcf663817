using Briraria.Platform.Converter.Module.Converters;
using Briraria.Platform.Converter.Module.FileWatcher;
using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Converter.Module.Localization;
using Briraria.Platform.Converter.Module.Logging;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Converter.Tests;

[Collection("Host")]
public class FolderServiceTests
{
    private readonly HostFixture _host;
    private readonly string _input;
    private readonly string _output;

    public FolderServiceTests(HostFixture host)
    {
        _host = host;
        _input = Path.Combine(host.WorkDir, "input");
        _output = Path.Combine(host.WorkDir, "output");
    }

    [Fact]
    public async Task A_document_put_in_input_becomes_a_pdf_in_output_and_the_input_is_deleted()
    {
        // Placed in input/5, a priority folder; the PDF is still expected directly in output, so
        // the numbered folder does not carry over.
        var word = Put(_host.Sample(".docx", _host.Samples, "path.docx"), "5");
        var myOffice = Put(_host.MyOfficeSample(".docx", _host.Samples, "myoffice.docx"));

        // Outputs and input deletion are polled separately, because the inputs may be removed
        // after the PDFs appear.
        await HostFixture.Poll(() => File.Exists(Path.Combine(_output, "path.docx.pdf")) && File.Exists(Path.Combine(_output, "myoffice.docx.pdf")), "pdfs");
        await HostFixture.Poll(() => !File.Exists(word) && !File.Exists(myOffice), "inputs deleted");

        Assert.Contains("Sample text", HostFixture.PdfText(Path.Combine(_output, "path.docx.pdf")));
        Assert.Contains("Sample text", HostFixture.PdfText(Path.Combine(_output, "myoffice.docx.pdf")));
        // No __102 page may be left once the file has been converted.
        Assert.False(File.Exists(Path.Combine(_output, "path.docx__102.html")));
        // At least one log__*.txt file in the log folder must hold the finished-conversion
        // message.
        Assert.Contains(Directory.GetFiles(Path.Combine(_host.WorkDir, "log"), "log__*.txt"),
            log => File.ReadAllText(log).Contains(ConverterModuleLocalization.ConvertFinished));
    }

    [Fact]
    public async Task A_task_file_converts_each_process_and_moves_to_output()
    {
        var data = Path.Combine(_input, "Data");
        // Task inputs sit in input/Data, and the task's processes name them without a folder;
        // their outputs are expected in output/Data.
        var docx = _host.Sample(".docx", data, "task_a.docx");
        var rtf = _host.Sample(".rtf", data, "task_b.rtf");
        // Two processes: one of type auto and one named Converter.Office.DocPrepare2; the task
        // file itself is expected to end up in output.
        Put(WriteTask("job.tsk", Process("auto", "task_a.docx", "task_a.pdf"), Process("Converter.Office.DocPrepare2", "task_b.rtf", "task_b.pdf")));

        await HostFixture.Poll(() => File.Exists(Path.Combine(_output, "job.tsk")), "task moved to output");
        await HostFixture.Poll(() => !File.Exists(docx) && !File.Exists(rtf), "task inputs deleted");

        Assert.Contains("Sample text", HostFixture.PdfText(Path.Combine(_output, "Data", "task_a.pdf")));
        Assert.Contains("Sample text", HostFixture.PdfText(Path.Combine(_output, "Data", "task_b.pdf")));
    }

    [Fact]
    public async Task A_file_no_converter_fits_gets_a_415_page_and_is_deleted()
    {
        // No converter fits .xyz, so a page carrying 415, the HTTP code for an unsupported media
        // type, is expected along with the deletion of the input.
        var input = Put(WriteSample("unknown.xyz", "x"));

        await HostFixture.Poll(() => File.Exists(Path.Combine(_output, "unknown.xyz__415.html")) && !File.Exists(input), "415 page");
    }

    [Fact]
    public async Task A_failed_conversion_gets_a_500_page_and_no_102_page()
    {
        // The text starts with the ZIP signature that a .docx begins with but is not a valid
        // document, so the conversion fails.
        var input = Put(WriteSample("broken.docx", "PK\u0003\u0004 broken"));

        await HostFixture.Poll(() => File.Exists(Path.Combine(_output, "broken.docx__500.html")), "500 page");

        // A failure leaves neither a __102 page, named for HTTP's processing code, nor a PDF.
        Assert.False(File.Exists(Path.Combine(_output, "broken.docx__102.html")));
        Assert.False(File.Exists(Path.Combine(_output, "broken.docx.pdf")));
        await HostFixture.Poll(() => !File.Exists(input), "input deleted");
    }

    [Fact]
    public void An_auto_process_fails_without_two_arguments_on_a_nested_task_and_when_its_converter_fails()
    {
        var data = Path.Combine(_input, "Data");
        // These files are written to input/Data, where the bare names in the processes below
        // point, as in the task test above.
        File.WriteAllText(Path.Combine(data, "auto_broken.docx"), "PK\u0003\u0004 broken");
        File.WriteAllText(Path.Combine(data, "auto_nested.tsk"), "<TaskContainer/>");

        // A process with only the input argument, whereas an auto process needs two.
        var oneArgument = RunTask(WriteTask("one.tsk", "<Process><ProcessFileName>auto</ProcessFileName><Arguments>" +
            "<Argument argumentType=\"input\">x.docx</Argument></Arguments></Process>"));
        // An auto process on a .tsk file is refused with NoTasksAutoConvert instead of running a
        // nested task.
        var nested = RunTask(WriteTask("nested.tsk", Process("auto", "auto_nested.tsk", "auto_nested.pdf")));
        var failed = RunTask(WriteTask("failed.tsk", Process("auto", "auto_broken.docx", "auto_broken.pdf")));

        Assert.False(oneArgument.success);
        // The expected message is SpecifyArgsForTaskType filled in with ConvertTask.AUTO.
        Assert.Equal(string.Format(ConverterModuleLocalization.SpecifyArgsForTaskType, ConvertTask.AUTO), oneArgument.message);
        Assert.False(nested.success);
        Assert.Equal(ConverterModuleLocalization.NoTasksAutoConvert, nested.message);
        // Only success is checked for the failed conversion, not its message.
        Assert.False(failed.success);
    }

    [Fact]
    public void The_priority_is_the_number_of_the_first_folder_under_input()
    {
        // The folders are created before the calls. The asserts trace the rule: input/0/sub gives
        // 0, input/7 gives 7, a folder whose name is no number gives 1, and a file directly in
        // input gives 1.
        Directory.CreateDirectory(Path.Combine(_input, "0", "sub"));
        Directory.CreateDirectory(Path.Combine(_input, "7"));
        Directory.CreateDirectory(Path.Combine(_input, "urgent"));

        Assert.Equal(0, PathHelper.GetFilePriority(_input, Path.Combine(_input, "0", "sub", "a.docx")));
        Assert.Equal(7, PathHelper.GetFilePriority(_input, Path.Combine(_input, "7", "a.docx")));
        Assert.Equal(1, PathHelper.GetFilePriority(_input, Path.Combine(_input, "urgent", "a.docx")));
        Assert.Equal(1, PathHelper.GetFilePriority(_input, Path.Combine(_input, "a.docx")));
    }

    [Fact]
    public async Task A_marked_file_leaves_the_totals_and_the_cleaner_drops_it_once_the_file_is_gone()
    {
        // 1000 ASCII characters written as UTF-8 without a byte-order mark give a 1000-byte file,
        // the size the totals expect.
        var file = WriteSample("marked.bin", new string('x', 1000));
        var dictionary = FilesDictionary.Current;
        // Totals are read first and compared by difference, because the host may be counting other
        // files at the same time.
        var (queue, size) = (dictionary.GetCurrentQueue(), dictionary.GetCurrentSize());

        Assert.True(dictionary.Add(file));
        // A second Add of the same path returns false and keeps the totals at one entry.
        Assert.False(dictionary.Add(file));
        Assert.Equal((queue + 1, size + 1000), (dictionary.GetCurrentQueue(), dictionary.GetCurrentSize()));
        // AddToRemove takes the file out of the totals at once, while the entry stays in the
        // dictionary.
        dictionary.AddToRemove(file);
        Assert.Equal((queue, size), (dictionary.GetCurrentQueue(), dictionary.GetCurrentSize()));

        dictionary.ClearMarkedForRemove();
        // ClearMarkedForRemove keeps a marked entry while its file still exists.
        Assert.True(dictionary.FileIsContanedInDict(file));
        // The host's ClearMarkedForRemove daemon passes every second.
        File.Delete(file);
        await HostFixture.Poll(() => !dictionary.FileIsContanedInDict(file), "entry dropped");
    }

    [Fact]
    public void The_log_names_levels_and_starts_a_new_file_when_its_file_is_gone()
    {
        var logDir = Path.Combine(_host.WorkDir, "log");
        var id = Guid.NewGuid().ToString("N");
        // Single demands exactly one log file holding the text; the GUID makes the text unique to
        // this run.
        string LogWith(string text) => Directory.GetFiles(logDir).Single(f => File.ReadAllText(f).Contains(text));

        LogManager.Current.WriteToLog(0, "first {0}", id);
        var first = LogWith("first " + id);
        // Deleting the current file makes the next write start a new one, which then holds the
        // second, third and fourth lines.
        File.Delete(first);
        LogManager.Current.WriteToLog(1, "second {0}", id);
        // Level 7 is still expected to be written as an Error line.
        LogManager.Current.WriteToLog(7, "third {0}", id);
        // A message given with no arguments keeps its braces.
        LogManager.Current.WriteToLog(1, "fourth {" + id + "}");

        var lines = File.ReadAllLines(LogWith("second " + id));
        Assert.Contains(lines, l => l.StartsWith("Warning. ") && l.EndsWith(" second " + id));
        Assert.Contains(lines, l => l.StartsWith("Error. ") && l.EndsWith(" third " + id));
        Assert.Contains(lines, l => l.EndsWith(" fourth {" + id + "}"));
        // The first file's name must match log__ followed by the digit groups and .txt.
        Assert.Matches(@"log__\d\d\.\d\d\.\d\d_\d\d\.\d\d\.txt$", first);
    }

    [Fact]
    public async Task The_load_log_gets_a_line_while_files_wait()
    {
        var loadDir = Path.Combine(_host.WorkDir, "log", "load");
        // Lines counts the lines of every file in log/load, so both a new file and a new line
        // raise it.
        int Lines() => Directory.GetFiles(loadDir).Sum(f => File.ReadAllLines(f).Length);
        var before = Lines();
        var waiting = WriteSample("waiting.bin", "x");
        // A waiting file in FilesDictionary gives the host something to report in the load log.
        FilesDictionary.Current.Add(waiting);
        try
        {
            await HostFixture.Poll(() => Lines() > before, "load log line", 20);
        }
        finally
        {
            // Removed in finally so that the queue totals other tests read go back to what they
            // were.
            FilesDictionary.Current.Remove(waiting);
        }

        // The last line of the newest load-log file must carry the queue field Очередь=.
        Assert.Contains("Очередь=", File.ReadAllLines(Directory.GetFiles(loadDir).OrderBy(File.GetLastWriteTime).Last()).Last());
    }

    [Fact]
    public async Task The_pulse_is_rewritten_whole_after_a_longer_text()
    {
        var pulse = Path.Combine(_output, "pulse.txt");
        // The old text is far longer than what the host writes, with a marker line at each end.
        File.WriteAllText(pulse, "date_ticks(1)\n" + new string('#', 500) + "\nfile_queue(99)\n");

        // Waits until the first line no longer reads date_ticks(1), that is, until the host has
        // written its own text.
        await HostFixture.Poll(() => !File.ReadAllText(pulse).StartsWith("date_ticks(1)"), "pulse rewritten", 15);

        var text = File.ReadAllText(pulse);
        // No # and no file_queue(99) may remain: the file must be written anew, not overwritten
        // from the start, which would leave the tail of the longer old text.
        Assert.DoesNotContain("#", text);
        Assert.DoesNotContain("file_queue(99)", text);
    }

    /// <summary>
    /// Moves a file into input (or a sub-folder of it) whole, as a copy that ends at once.
    /// </summary>
    private string Put(string file, string folder = "")
    {
        // An empty folder adds nothing to the path, so the file lands directly in input.
        var target = Path.Combine(_input, folder, Path.GetFileName(file));
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        // overwrite true replaces any file of the same name left in input.
        File.Move(file, target, true);
        return target;
    }

    private string WriteSample(string name, string text)
    {
        var path = Path.Combine(_host.Samples, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Joins the process elements inside one TaskContainer root.
    /// </summary>
    private string WriteTask(string name, params string[] processes)
        => WriteSample(name, "<TaskContainer>" + string.Concat(processes) + "</TaskContainer>");

    /// <summary>
    /// One Process element with its input and output Argument elements, in the form the task tests
    /// write.
    /// </summary>
    private static string Process(string name, string input, string output)
        => $"<Process><ProcessFileName>{name}</ProcessFileName><Arguments><Argument argumentType=\"input\">{input}</Argument>" +
           $"<Argument argumentType=\"output\">{output}</Argument></Arguments></Process>";

    private static ConvertInfo RunTask(string taskFile)
    {
        // The cast expects GetConverter to return a ConvertTask for a .tsk path; these tests never
        // check the output path passed here.
        var task = (ConvertTask)ConverterHelper.GetConverter(taskFile, taskFile + ".out", NullLogger.Instance);
        task.Convert(NullLogger.Instance);
        return task.Info;
    }
}
