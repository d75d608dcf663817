// Stand-in for the platform's daemon library: the registrator a module's Startup derives from,
// the type descriptions it lists, and the base of each background service. The host stand-in
// runs each listed type as one instance on its virtual host.
using Briraria.Platform.Daemon.Enums;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Daemon
{
    public abstract class DaemonRegistrator
    {
        /// <summary>
        /// Makes the module's controllers known to MVC.
        /// </summary>
        public virtual void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers().AddApplicationPart(GetType().Assembly);
        }

        public abstract IEnumerable<TypeInfo> GetTypeCollection();

        public virtual void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
        }
    }

    public class TypeInfo
    {
        public TypeInfo(Type type, string group, string name, MultiInstanceType multiInstanceType,
            DaemonKindType kindType, DaemonConfigType configKind, Type configType = null)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}

namespace Briraria.Platform.Daemon.Enums
{
    public enum MultiInstanceType { Instance }

    public enum DaemonKindType { Daemon }

    public enum DaemonConfigType { Module }
}

namespace Briraria.Platform.Daemon.Types
{
    public abstract class BaseDaemon
    {
        public DaemonInstance CurrentInstance { get; private set; }

        public ILogger Logger { get; private set; }

        public DaemonDelay Delay { get; } = new DaemonDelay();

        public CancellationTokenSource CancellationToken { get; private set; }

        /// <summary>
        /// Runs the daemon's work on the instance until it ends or the token is cancelled.
        /// </summary>
        public async Task RunAsync(DaemonInstance instance, ILogger logger, System.Threading.CancellationToken stopping)
        {
            CurrentInstance = instance;
            Logger = logger;
            CancellationToken = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(stopping);
            try
            {
                await WorkProcessAsync();
            }
            catch (OperationCanceledException) when (CancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                instance.CurrentErrorMessage = ex.Message;
                logger.LogError(ex, "Daemon {daemon} stopped", GetType().Name);
            }
        }

        protected abstract Task WorkProcessAsync();

        protected void CheckCancel() => CancellationToken.Token.ThrowIfCancellationRequested();

        protected void MarkInfoMessage(string message)
        {
            CurrentInstance.InfoMessage = message;
            Logger.LogInformation("{daemon}: {message}", GetType().Name, message);
        }

        protected Task WaitAsync() => Task.Delay(Delay.Interval, CancellationToken.Token);
    }

    public class DaemonDelay
    {
        public int Hours { get; set; }
        public int Seconds { get; set; }
        public TimeSpan Interval => TimeSpan.FromHours(Hours) + TimeSpan.FromSeconds(Seconds);
    }

    public class DaemonInstance
    {
        public string CurrentErrorMessage { get; set; }
        public string InfoMessage { get; set; }
        public VirtHost VirtHost { get; set; }
        public VirtualInstance VirtualInstance { get; set; }
    }

    public class VirtHost
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long UserId { get; set; }

        public Task<long> GetCurrentUserId() => Task.FromResult(UserId);
    }

    public class VirtualInstance
    {
        public string Name { get; set; }
    }

    public class DaemonMetric
    {
    }
}
