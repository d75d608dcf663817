/*
 * Attaches session, request and operation properties to the platform log context and returns the
 * handle that SetProperties gives back.
 */
using Briraria.Platform.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Converter.Module.Helpers
{
    public static class LoggerContextHelper
    {
        public static IDisposable GetLogContext(string sesionId, string requestId, string operation)
        {
            try
            {
                // The user id and user name are set to empty strings. If the service provider is
                // already disposed, null is returned, so callers must allow for a null handle.
                return Settings.Current.ServiceProvider.GetRequiredService<ILogContext>().SetProperties(
                new ValueTuple<string, object>[] {
                    new ("eosuserid", ""),
                    new ("eosusername", ""),
                    new ("eossessionid", sesionId),
                    new ("RequestId", requestId),
                    new ("Operation", operation) });
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }
    }
}
