/*
 * Exposes HTTP endpoints under the Converter route that check service liveness, run file
 * conversions and pick a converter instance. The conversion endpoints map request paths through
 * PathHelper.GetWorkDirFileName, get a converter from ConverterHelper and call Convert with the
 * controller's logger. Thrown exceptions become 400 responses through Error. For the task and
 * file-to-file endpoints, a converter whose Info reports no success becomes a problem response
 * through ErrorStatus500. The only state the endpoints share is the injected logger.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Module.Helpers;
using Briraria.Platform.Converter.Module.Localization;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.Module.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Settings.Converter;
using Microsoft.Extensions.Hosting;

namespace Briraria.Platform.Converter.Module.Controllers;

[Route("Converter")]
public class ConverterController : Controller
{
    private readonly ILogger<ConverterController> _logger;

    public ConverterController(
        ILogger<ConverterController> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Ошибка
    /// </summary>
    /// <param name="message">Сообщение</param>
    private ActionResult Error(string message)
    {
        _logger.LogError(message);
        // BadRequest answers with status 400 and the message as the response body.
        return BadRequest(message);
    }

    /// <summary>
    /// Ошибка 500
    /// </summary>
    /// <param name="message">Сообщение</param>
    private ActionResult ErrorStatus500(string message)
    {
        _logger.LogError(message);
        // With the status argument left null, Problem builds a ProblemDetails response with status
        // 500.
        return Problem(message, null, null);
    }

    [HttpGet]
    [Route("GetStatusService")]
    public async Task<ActionResult> GetStatus()
    {
        // Liveness is refreshed against the configured output directory on every request, before
        // IsAlive is read.
        StatusServiceHelper.UpdateLifeInfo(Settings.Current.OutputDir);
        if (StatusServiceHelper.IsAlive)
            return Ok();
        // An unavailable service is reported as 400 through Error, with a localized message.
        return Error(ConverterModuleLocalization.ServiceUnavailable);
    }

    [HttpPost]
    [Route("ConvertTask")]
    public async Task<ActionResult> ConvertFromTask([FromBody] TaskContainer taskContainer)
    {
        try
        {
            // Both paths are rewritten in place on the request object before it is handed to
            // ConverterHelper, so the converter receives the mapped names.
            taskContainer.Input.InputFile = PathHelper.GetWorkDirFileName(taskContainer.Input.InputFile);
            taskContainer.Output.OutputPdfFile = PathHelper.GetWorkDirFileName(taskContainer.Output.OutputPdfFile);
            var converter = ConverterHelper.GetConverter(taskContainer, _logger);
            converter.Convert(_logger);
            // A converter that finishes without throwing but reports success false gives a problem
            // response carrying its own message.
            return converter.Info.success ? Ok() : ErrorStatus500(converter.Info.message);
        }
        catch (Exception ex)
        {
            return Error(ex.Message);
        }
    }

    [HttpGet]
    [Route("ConvertFileToFile")]
    public async Task<ActionResult> ConvertFromToFile([FromQuery] string input, [FromQuery] string output)
    {
        try
        {
            var converter = ConverterHelper.GetConverter(PathHelper.GetWorkDirFileName(input), PathHelper.GetWorkDirFileName(output), _logger);
            converter.Convert(_logger);
            return converter.Info.success ? Ok() : ErrorStatus500(converter.Info.message);
        }
        catch (Exception ex)
        {
            return Error(ex.Message);
        }
    }

    /// <param name="input">Путь к файлу</param>
    [HttpGet]
    [Route("ConvertFileToFileResult")]
    public async Task<IActionResult> ConvertToFile([FromQuery] string input)
    {        
        // Declared outside the callback so that the stream filled inside useTempDir can be
        // returned after that call finishes.
        Stream? result = null;
        try
        {
            PathHelper.useTempDir(tempDir =>
            {
                // The output name is the input file name with .pdf appended, so report.docx
                // becomes report.docx.pdf inside the temporary directory.
                string fullTempFile = Path.Combine(tempDir, Path.GetFileName(input) + ".pdf");
                ConverterHelper.GetConverter(PathHelper.GetWorkDirFileName(input), fullTempFile, _logger).Convert(_logger);
                // The whole PDF is read into memory, so the response no longer needs the file on
                // disk once the callback returns.
                result = new MemoryStream(System.IO.File.ReadAllBytes(fullTempFile));
                result.Seek(0, SeekOrigin.Begin);
            });
            return File(result, "application/pdf");
        }        
        catch (Exception ex)
        {
            return Error(ex.Message);
        }
    }

    [HttpPost]
    [Route("GetBestConverterInstace")]
    public async Task<IActionResult> GetBestConverterInstace([FromBody] ConverterUse converterUse)
    {
        try
        {
            // The chosen instance name is returned as the body of a 200 response.
            string bestConverter = await BestConverterHelper.GetBestConverterInstance(converterUse);
            return Ok(bestConverter);
        }
        catch (Exception ex)
        {
            return Error(ex.Message);
        }
    }
}
