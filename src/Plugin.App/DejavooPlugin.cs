/*
 * Plug-in entry point. The constructor sets up file logging and builds an Autofac container of the
 * services. It then resolves every type marked [Precreation] and registers with iikoFront those
 * that are payment processors or cheque task processors. Finally it adds three plug-ins menu
 * buttons and starts the remote pay timer. Each registration handle goes into _subscriptions, and
 * Dispose releases them together with the timer, the container and the logger.
 * PluginContext.Operations and Integration must be set before the plug-in is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Autofac;
using Clients.Dejavoo;
using Clients.Dejavoo.Interfaces;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.App.Services.Configs;
using Plugin.App.Services.Dejavoo;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Devices;
using Serilog;
using ILogger = Serilog.ILogger;

[assembly: InternalsVisibleTo("Plugin.App.Tests")]

namespace Plugin.App
{
    /// <summary>
    /// The plug-in created by iikoFront: registers the Dejavoo payment systems, the cheque task processor,
    /// the plug-ins menu buttons and the remote pay timer.
    /// </summary>
    [PluginLicenseModuleId(GeneralConstantsService.PluginLicense)]
    public sealed class DejavooPlugin : IFrontPlugin
    {
        /// <summary>
        /// The period of the remote pay check.
        /// </summary>
        public static readonly TimeSpan RemotePayPeriod = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Kept as the concrete Logger so Dispose can flush and close the log file.
        /// </summary>
        private readonly Serilog.Core.Logger _logger;
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private readonly Timer _timer;

        public DejavooPlugin()
        {
            // A daily rolling file in a "logs" folder under the configs directory; Serilog inserts
            // the date before the extension.
            _logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "logs", "dejavoo-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
            // Code that logs through the static Serilog Log writes to the same file.
            Log.Logger = _logger;

            var operations = PluginContext.Operations;
            // The attribute is checked without inheritance, so only types marked directly are
            // precreated.
            var precreationTypes = GetTypes()
                .Where(type => type.IsDefined(typeof(PrecreationAttribute), false))
                .ToList();

            var builder = new ContainerBuilder();
            builder.RegisterInstance<ILogger>(_logger);
            builder.RegisterInstance<IAppCache>(new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))));
            builder.RegisterInstance(operations);
            builder.RegisterInstance(PluginContext.Integration);
            // A SingleInstance lambda runs AuthenticateByPin once, on the first resolve and not at
            // build time. A failed authentication therefore surfaces when a service needing the
            // credentials is first resolved.
            builder.Register(_ => operations.AuthenticateByPin(new GeneralConstantsService().IikoUserPin)).SingleInstance();
            builder.RegisterType<DejavooConfigurationService>().As<BaseConfigurationService<DejavooConfig>>().SingleInstance();
            // The client gets a delegate over the configuration service, not the server string, so
            // later saves are picked up.
            builder.Register<IPaymentClient>(context =>
            {
                var configurationService = context.Resolve<BaseConfigurationService<DejavooConfig>>();
                return new PaymentClient(() => configurationService.Get().Server);
            }).SingleInstance();
            builder.RegisterType<PaymentsService>().As<IPaymentsService>().SingleInstance();
            builder.RegisterType<ReceiptFooterStorageService>().As<IReceiptFooterStorageService>().SingleInstance();
            builder.RegisterType<PrintService>().As<IPrintService>().SingleInstance();
            builder.RegisterType<TerminalService>().As<ITerminalService>().SingleInstance();
            builder.RegisterType<ViewService>().As<IViewService>().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            // The two view models are not SingleInstance: each resolve builds a new one, so
            // reopening a window reloads its data.
            builder.RegisterType<DejavooConfiguratorViewModel>();
            builder.RegisterType<AdjustmentTipsViewModel>();
            // SingleInstance makes the object registered with iikoFront below the same one other
            // services receive from the container.
            precreationTypes.ForEach(type => builder.RegisterType(type).SingleInstance());
            Container = builder.Build();

            // Resolved eagerly in the constructor. A type implementing both interfaces is
            // registered both as a payment system and as a cheque task processor.
            foreach (var instance in precreationTypes.Select(Container.Resolve))
            {
                if (instance is IPaymentProcessor paymentProcessor)
                    _subscriptions.Add(operations.RegisterPaymentSystem(paymentProcessor));
                if (instance is IChequeTaskProcessor chequeTaskProcessor)
                    _subscriptions.Add(operations.RegisterChequeTaskProcessor(chequeTaskProcessor));
            }

            var viewService = Container.Resolve<IViewService>();
            var terminalService = Container.Resolve<ITerminalService>();
            // The callback receives a tuple whose vm is the view manager for the window.
            _subscriptions.Add(operations.AddButtonToPluginsMenu("Dejavoo: Configuration", x => viewService.ShowDejavooConfiguration(x.vm)));
            _subscriptions.Add(operations.AddButtonToPluginsMenu("Dejavoo: Adjustment tips", x => viewService.ShowAdjustmentTips(x.vm)));
            _subscriptions.Add(operations.AddButtonToPluginsMenu("Dejavoo: Settle", _ => terminalService.Settle()));

            // A System.Threading.Timer fires at once and then every RemotePayPeriod on a
            // thread-pool thread, without waiting for the previous tick to finish. The catch keeps
            // an exception from escaping the callback, which would terminate the process, and logs
            // it instead.
            _timer = new Timer(_ =>
            {
                try
                {
                    // PluginContext.Operations is read on every tick instead of using the value
                    // captured at construction.
                    terminalService.RemotePay(PluginContext.Operations);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "[{Method}] {Message}", nameof(ITerminalService.RemotePay), ex.Message);
                }
            }, null, TimeSpan.Zero, RemotePayPeriod);
            _logger.Information("Plugin {Version} started", GeneralConstantsService.Version);
        }

        /// <summary>
        /// The container of the plug-in's services.
        /// </summary>
        internal IContainer Container { get; }

        /// <summary>
        /// Returns the plug-in's types that load here (the WPF views load on Windows only).
        /// </summary>
        private static Type[] GetTypes()
        {
            try
            {
                return typeof(DejavooPlugin).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that failed to load appear as null entries in ex.Types and are dropped, so
                // the remaining types can still be scanned.
                return ex.Types.Where(type => type != null).ToArray();
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // The timer goes first so no new RemotePay tick starts during teardown; a tick already
            // running is not waited for. The logger goes last so the earlier steps can still log.
            _timer.Dispose();
            _subscriptions.ForEach(subscription => subscription.Dispose());
            Container.Dispose();
            _logger.Dispose();
        }
    }
}
