/*
 * Runs a callback with a mutation context and an app-settings service taken from a fresh DI scope.
 * The scope is disposed only after the callback's task completes.
 */
using Briraria.Platform.AppSettings;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Converter.Module.Helpers;

public static class DBHelper
{
    public static async Task InContext(Func<MutationContext, IAppSettingsService, Task> func, long? userId)
    {
        var serviceScopeFactory = Settings.Current.ServiceProvider.GetRequiredService<IServiceScopeFactory>();

        using IServiceScope scope = serviceScopeFactory.CreateScope();

        var sp = scope.ServiceProvider;

        IAppSettingsService appSettingsService = sp.GetRequiredService<IAppSettingsService>();
        var appSettingsContext = sp.GetRequiredService<IAppSettingsContext>();
        var middlewareContextFactory = sp.GetRequiredService<IMiddlewareContextFactory>();
        // A null userId becomes "0", and rights verification is switched off on the context before
        // func receives it.
        var mutationContext = await middlewareContextFactory.CreateMutationContextAsync(userId?.ToString() ?? "0", null);
        mutationContext.SetVerifyRights(false);
        await func(mutationContext, appSettingsService);
    }
}
