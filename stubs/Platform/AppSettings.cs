// Stand-in for the platform's app-settings store and storage middleware: settings objects of a
// type, keyed by instance, are read from the host's configuration section "Briraria:<type name>",
// which follows changes of the settings file.
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.AppSettings
{
    public interface IAppSettingsContext
    {
        IConfiguration Configuration { get; }
    }

    public interface IAppSettingsService
    {
        Task<Dictionary<string, T>> GetAllAsync<T>(MutationContext context) where T : class;
    }

    public class AppSettingsContext : IAppSettingsContext
    {
        public AppSettingsContext(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }
    }

    public class AppSettingsService : IAppSettingsService
    {
        private readonly IAppSettingsContext _context;

        public AppSettingsService(IAppSettingsContext context)
        {
            _context = context;
        }

        public Task<Dictionary<string, T>> GetAllAsync<T>(MutationContext context) where T : class
        {
            var section = _context.Configuration.GetSection("Briraria:" + typeof(T).Name);
            return Task.FromResult(section.GetChildren().ToDictionary(s => s.Key, s => s.Get<T>()));
        }
    }

    public static class AppSettingsServiceCollectionExtensions
    {
        public static IServiceCollection AddAppSettings(this IServiceCollection services)
            => services.AddScoped<IAppSettingsContext, AppSettingsContext>()
                .AddScoped<IAppSettingsService, AppSettingsService>()
                .AddScoped<IMiddlewareContextFactory, MiddlewareContextFactory>();
    }
}

namespace Briraria.Platform.Storage.Middleware
{
    /// <summary>
    /// The stand-in store keeps no rights, so there is nothing for the context to check.
    /// </summary>
    public class MutationContext
    {
        public void SetVerifyRights(bool verifyRights) { }
    }

    public interface IMiddlewareContextFactory
    {
        Task<MutationContext> CreateMutationContextAsync(string userId, string sessionId);
    }

    public class MiddlewareContextFactory : IMiddlewareContextFactory
    {
        public Task<MutationContext> CreateMutationContextAsync(string userId, string sessionId)
            => Task.FromResult(new MutationContext());
    }
}
