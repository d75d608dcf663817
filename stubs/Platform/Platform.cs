// Stand-in for the smaller platform libraries the converter module uses: the start-up logger,
// the event types of its log, the log context, the SMB settings block and the Aspose licence
// setter.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Briraria.Platform.Host.Module
{
    public static class StartupLogger
    {
        public static ILogger Logger { get; set; } = NullLogger.Instance;
    }
}

namespace Briraria.Platform.Contracts.Events.Event
{
    /// <summary>
    /// Ordered as the converter log's levels: information, warning, error.
    /// </summary>
    public enum EventType
    {
        Information,
        Warning,
        Error
    }
}

namespace Briraria.Platform.Logging
{
    public interface ILogContext
    {
        IDisposable SetProperties(ValueTuple<string, object>[] properties);
    }

    /// <summary>
    /// Pushes the properties as a logging scope.
    /// </summary>
    public class LogContext : ILogContext
    {
        private readonly ILogger _logger;

        public LogContext(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("Briraria");
        }

        public IDisposable SetProperties(ValueTuple<string, object>[] properties)
            => _logger.BeginScope(properties.ToDictionary(p => p.Item1, p => p.Item2));
    }
}

namespace Briraria.Platform.Logging.Extensions
{
    public static class LogContextServiceCollectionExtensions
    {
        public static IServiceCollection AddLogContext(this IServiceCollection services)
            => services.AddSingleton<ILogContext, LogContext>();
    }
}

namespace Briraria.Platform.Settings.Abstractions
{
    /// <summary>
    /// Whether an instance works in a network share, and which.
    /// </summary>
    public class UseSmb
    {
        public bool Enabled { get; init; }
        public string SharePath { get; init; }
    }
}

namespace Briraria.Platform.ThirdParty.AsposeLicense
{
    /// <summary>
    /// Applies no licence: there is none here, and the engine stand-ins have no licence check.
    /// </summary>
    public static class SetAsposeLicense
    {
        public static void CellsLicense() { }
        public static void HtmlLicense() { }
        public static void ImagingLicense() { }
        public static void SlidesLicense() { }
        public static void WordsLicense() { }
    }
}
