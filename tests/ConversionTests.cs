/*
 * Checks PDF conversion in two ways: in process, through converters that
 * ConverterHelper.GetConverter picks or that are built directly, and through the host's HTTP
 * endpoints ConvertFileToFile, ConvertFileToFileResult and ConvertTask, reached with
 * HostFixture.Http. Each test gets its own folder under temp/conversion in the work folder, so the
 * samples and outputs of different tests never meet. Results are judged from the written PDF
 * through HostFixture.PdfText and PdfInfo, not only from the converters' own reports. Tests that
 * change Settings.Current save the fields first and put them back in finally, because the other
 * tests of the "Host" collection read the same settings.
 */
using System.Net;
using System.Net.Http.Json;
using Briraria.Platform.Converter.Module;
using Briraria.Platform.Converter.Module.Converters;
using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Converter.Tests;

[Collection("Host")]
public class ConversionTests
{
    private readonly HostFixture _host;
    private readonly string _dir;

    public ConversionTests(HostFixture host)
    {
        _host = host;
        // xUnit builds a new class instance for each test, so each test gets a new GUID folder;
        // the N format gives 32 hex digits without dashes.
        _dir = Path.Combine(host.WorkDir, "temp", "conversion", Guid.NewGuid().ToString("N"));
    }

    [Theory]
    [InlineData(".docx", typeof(ConvertAsposeWord))]
    [InlineData(".xlsx", typeof(ConvertAsposeExcel))]
    [InlineData(".pptx", typeof(ConvertAsposePowerPoint))]
    [InlineData(".png", typeof(ConvertAsposeImage))]
    [InlineData(".html", typeof(ConvertAsposeHtml))]
    [InlineData(".txt", typeof(ConvertAsposeText))]
    public void Each_kind_becomes_a_pdf_that_shows_its_input(string extension, Type converterType)
    {
        var input = _host.Sample(extension, _dir);
        var output = input + ".pdf";

        // GetConverter decides by the input's extension; each theory row names the class expected
        // for that kind.
        var converter = ConverterHelper.GetConverter(input, output, NullLogger.Instance);
        Assert.IsType(converterType, converter);
        converter.Convert(NullLogger.Instance);

        // The assert shows Info.message when success is false.
        Assert.True(converter.Info.success, converter.Info.message);
        // A PNG carries no text to extract, so it is checked for exactly one page; the \n after
        // the 1 keeps 10 or 11 pages from matching.
        if (extension == ".png")
            Assert.Matches(@"Pages:\s+1\n", HostFixture.PdfInfo(output));
        else
            Assert.Contains("Sample text", HostFixture.PdfText(output));
    }

    [Fact]
    public async Task ConvertFileToFile_writes_the_pdf_and_refuses_an_unknown_kind_a_failed_conversion_and_a_path_outside_the_work_folder()
    {
        var input = _host.Sample(".docx", _dir);
        var output = Path.Combine(_dir, "out.pdf");
        var unknown = Path.Combine(_dir, "a.xyz");
        File.WriteAllText(unknown, "x");
        // A sample under the fixture's root but outside the work folder, used for both the read
        // refusal and the write refusal.
        var outside = _host.Sample(".docx", Path.Combine(_host.Root, "outside"));
        // Both paths are escaped so that separators and spaces stay inside one query value.
        Task<HttpResponseMessage> Convert(string from, string to)
            => _host.Http.GetAsync($"ConvertFileToFile?input={Uri.EscapeDataString(from)}&output={Uri.EscapeDataString(to)}");

        // A relative path is taken from the work folder.
        var response = await Convert(Path.GetRelativePath(_host.WorkDir, input), output);
        // An unknown extension is expected to give 400; a separate output name keeps it from
        // colliding with the first result.
        var refused = await Convert(unknown, output + "2");
        // The missing folder is never created, so writing fails inside the work folder and the
        // expected code is 500 rather than a refusal.
        var failed = await Convert(input, Path.Combine(_dir, "missing", "out.pdf"));
        var readOutside = await Convert(outside, Path.Combine(_dir, "outside.pdf"));
        // outside + .pdf puts the output beside the outside sample, which the endpoint must refuse
        // to write.
        var writeOutside = await Convert(input, outside + ".pdf");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Sample text", HostFixture.PdfText(output));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
        // Both outside cases are compared as one tuple, so a failure shows the two codes together.
        Assert.Equal((HttpStatusCode.BadRequest, HttpStatusCode.BadRequest), (readOutside.StatusCode, writeOutside.StatusCode));
        Assert.False(File.Exists(Path.Combine(_dir, "outside.pdf")));
        Assert.False(File.Exists(outside + ".pdf"));
    }

    [Fact]
    public async Task ConvertFileToFileResult_returns_the_pdf_of_a_file_in_the_work_folder_only()
    {
        var input = _host.Sample(".html", _dir);
        var outside = _host.Sample(".html", Path.Combine(_host.Root, "outside"));

        // Only input is given; the PDF comes back as the response body and is written to
        // result.pdf so that its text can be read.
        var response = await _host.Http.GetAsync($"ConvertFileToFileResult?input={Uri.EscapeDataString(input)}");
        var refused = await _host.Http.GetAsync($"ConvertFileToFileResult?input={Uri.EscapeDataString(outside)}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
        var pdf = Path.Combine(_dir, "result.pdf");
        File.WriteAllBytes(pdf, await response.Content.ReadAsByteArrayAsync());
        Assert.Contains("Sample text", HostFixture.PdfText(pdf));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
    }

    [Fact]
    public async Task ConvertTask_converts_the_task_input_to_its_output_and_refuses_a_failure_or_a_path_outside_the_work_folder()
    {
        var input = _host.Sample(".xlsx", _dir);
        var output = Path.Combine(_dir, "task.pdf");
        var outside = _host.Sample(".xlsx", Path.Combine(_host.Root, "outside"));
        // The anonymous object carries only the two fields this test sets, shaped as a task's
        // Input.InputFile and Output.OutputPdfFile.
        Task<HttpResponseMessage> Post(string from, string to)
            => _host.Http.PostAsJsonAsync("ConvertTask", new { Input = new { InputFile = from }, Output = new { OutputPdfFile = to } });

        var response = await Post(input, output);
        var failed = await Post(input, Path.Combine(_dir, "missing", "task.pdf"));
        // A refused outside input must also leave no output file, which the last assert checks.
        var refused = await Post(outside, Path.Combine(_dir, "outside.pdf"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Sample text", HostFixture.PdfText(output));
        Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.False(File.Exists(Path.Combine(_dir, "outside.pdf")));
    }

    [Fact]
    public void ConvertSkiaSharpImage_draws_the_image_on_a_page_of_its_size()
    {
        var input = _host.Sample(".png", _dir);
        var output = input + ".pdf";

        // Built directly, because GetConverter maps .png to ConvertAsposeImage, as the first
        // theory shows.
        var converter = new ConvertSkiaSharpImage(input, output, PdfFormat.Pdf, PdfVersion.Default, 0);
        converter.Convert(NullLogger.Instance);

        Assert.True(converter.Info.success, converter.Info.message);
        // The page is expected to be 40 by 20 points, the size the test ties to its sample image.
        Assert.Matches(@"Page size:\s+40 x 20 pts", HostFixture.PdfInfo(output));
    }

    [Fact]
    public void A_pdfa_format_gives_a_pdfa_file_and_a_plain_pdf_the_version_asked_for()
    {
        var input = _host.Sample(".docx", _dir);

        // Same input and version, two formats: PdfA2b should add PDF/A part 2 identification
        // metadata, while plain Pdf should keep version 1.5 and add none.
        var pdfA = new ConvertAsposeWord(input, input + ".a.pdf", PdfFormat.PdfA2b, PdfVersion.Pdf15, 0, false, null);
        pdfA.Convert(NullLogger.Instance);
        var plain = new ConvertAsposeWord(input, input + ".15.pdf", PdfFormat.Pdf, PdfVersion.Pdf15, 0, false, null);
        plain.Convert(NullLogger.Instance);

        // The raw file is searched for the pdfaid:part element of its XMP metadata.
        Assert.Contains("pdfaid:part>2<", File.ReadAllText(input + ".a.pdf"));
        Assert.Matches(@"PDF version:\s+1\.5", HostFixture.PdfInfo(input + ".15.pdf"));
        Assert.DoesNotContain("pdfaid", File.ReadAllText(input + ".15.pdf"));
    }

    [Fact]
    public void The_converter_is_chosen_by_the_settings_lists_ignoring_case()
    {
        var settings = Settings.Current;
        var (wordExt, imageExt) = (settings.WordExt, settings.ImageExt);
        try
        {
            // .txt is added to Word's list while it stays in the text list, to test which list
            // wins; .png is removed from the image list.
            settings.WordExt = wordExt.Append(".txt").ToArray();
            settings.ImageExt = imageExt.Where(x => x != ".png").ToArray();

            // An upper-case .DOCX still maps to Word, so matching ignores case; the paths need not
            // exist for these calls.
            Assert.IsType<ConvertAsposeWord>(ConverterHelper.GetConverter("/in/A.DOCX", "/out/a.pdf", NullLogger.Instance));
            // Word's list is looked at before the text list.
            Assert.IsType<ConvertAsposeWord>(ConverterHelper.GetConverter("/in/a.txt", "/out/a.pdf", NullLogger.Instance));
            // With .png out of the image list, no other list claims it, so no converter is
            // returned.
            Assert.Null(ConverterHelper.GetConverter("/in/a.png", "/out/a.pdf", NullLogger.Instance));
            Assert.Null(ConverterHelper.GetConverter("/in/a.xyz", "/out/a.pdf", NullLogger.Instance));
        }
        finally
        {
            (settings.WordExt, settings.ImageExt) = (wordExt, imageExt);
        }
    }

    [Theory]
    [InlineData(".docx", true, true, typeof(MyOfficeConverter))]
    [InlineData(".docx", false, true, typeof(ConvertAsposeWord))]
    [InlineData(".docx", true, false, null)]
    [InlineData(".xlsx", true, true, typeof(MyOfficeConverter))]
    [InlineData(".xlsx", false, true, typeof(ConvertAsposeExcel))]
    [InlineData(".xlsx", false, false, null)]
    public void A_myoffice_document_follows_the_myoffice_switches(string extension, bool useDocApi, bool convertMyOffice, Type expected)
    {
        // MyOfficeSample writes a document recognised as MyOffice's, named myoffice plus the
        // extension.
        var input = _host.MyOfficeSample(extension, _dir, "myoffice" + extension);
        var settings = Settings.Current;
        var saved = (settings.UseDocAPIForMyOfficeWord, settings.UseDocAPIForMyOfficeExcel, settings.ConvertMyOfficeWord, settings.ConvertMyOfficeExcel);
        // All four switches are saved as one tuple and restored together in finally.
        try
        {
            (settings.UseDocAPIForMyOfficeWord, settings.UseDocAPIForMyOfficeExcel) = (useDocApi, useDocApi);
            (settings.ConvertMyOfficeWord, settings.ConvertMyOfficeExcel) = (convertMyOffice, convertMyOffice);

            // The Word and Excel switches are set alike, so each row holds for both kinds. With
            // convert on, the doc-API switch chooses MyOfficeConverter over the Aspose converter
            // of the kind; with convert off, no converter is returned whatever the doc-API switch
            // says.
            var converter = ConverterHelper.GetConverter(input, input + ".pdf", NullLogger.Instance);

            // converter?.GetType() gives null when no converter is chosen, which matches the null
            // rows.
            Assert.Equal(expected, converter?.GetType());
        }
        finally
        {
            (settings.UseDocAPIForMyOfficeWord, settings.UseDocAPIForMyOfficeExcel, settings.ConvertMyOfficeWord, settings.ConvertMyOfficeExcel) = saved;
        }
    }
}
