/*
 * Provides the shared setup for the plug-in tests. The constructor reserves a free local port and
 * a unique temporary config directory. Start then launches the SpinServer process on that port and
 * waits until it accepts connections. Next it writes a one-terminal config and builds the
 * in-memory host, optionally without one payment type, and only then creates the plug-in. Dispose
 * tears these down in reverse order: plug-in first, then the server process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Clients.Dejavoo;
using Plugin.App.Extensions;
using Plugin.App.Models;
using Plugin.App.Services;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.InMemory;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests
{
    /// <summary>
    /// Picks a free port for the SPIn stand-in; <see cref="Start"/> starts it, then the in-memory iikoFront host and the plug-in against it.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected const string CardPay = "Dejavoo Card Pay";
        protected const string Tpn = "Z11TESTTPN01";
        protected const string AuthKey = "TestAuthKey01";

        private readonly int _port;
        private Process _spin;

        protected PluginTest()
        {
            // Binding to port 0 makes the OS pick a free port, which is read back and then
            // released for the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = $"http://127.0.0.1:{_port}";
            // The client reads the address through a delegate, so it always uses the current
            // Server value.
            Client = new PaymentClient(() => Server);
            // A new GUID per test instance keeps each test's config file apart.
            ConfigsDirectory = Path.Combine(Path.GetTempPath(), "dejavoo-tests", Guid.NewGuid().ToString());
        }

        protected string Server { get; }

        protected string ConfigsDirectory { get; }

        protected PaymentClient Client { get; }

        protected InMemoryFront Host { get; private set; }

        protected DejavooPlugin Plugin { get; set; }

        /// <summary>Starts the SPIn stand-in with its extra settings, writes the configuration with one terminal, then starts the host
        /// (without the missing payment type, as when it is not set up in iikoOffice) and the plug-in.</summary>
        protected void Start(string authKey = AuthKey, bool isMain = true, string spinSettings = "", string missingPaymentType = null)
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output directory until the folder holding Plugin.sln is found, so
            // the built SpinServer.dll can be located from any build output path.
            while (!File.Exists(Path.Combine(root, "Plugin.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var dll = Directory.GetFiles(Path.Combine(root, "stubs", "SpinServer", "bin"), "SpinServer.dll", SearchOption.AllDirectories).First();
            // The server is given the test's address through --urls, followed by any extra
            // settings the test passes.
            _spin = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Server} {spinSettings}")
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                UseShellExecute = false,
            });
            // Polls the port every 200 ms. Once attempt reaches 100, the filter no longer matches
            // and the SocketException escapes, so a server that never starts fails the test after
            // about 20 seconds.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", _port))
                        break;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(200);
                }
            }
            Directory.CreateDirectory(ConfigsDirectory);
            File.WriteAllText(Path.Combine(ConfigsDirectory, "dejavoo_config.xml"),
                $"<DejavooConfig><Server>{Server}</Server><Terminals><DejavooTerminal><Tpn>{Tpn}</Tpn><AuthKey>{authKey}</AuthKey>" +
                $"<IsMain>{isMain.ToString().ToLower()}</IsMain><MerchantNumber>1</MerchantNumber></DejavooTerminal></Terminals></DejavooConfig>");
            // The host is built only after the config file exists, and the plug-in is created last
            // so that it starts against a host already set up.
            Host = new InMemoryFront(ConfigsDirectory, new GeneralConstantsService().IikoUserPin);
            ((InMemoryOperationService)Host.Operations).PaymentTypes.RemoveAll(type => type.Name == missingPaymentType);
            Plugin = new DejavooPlugin();
        }

        protected static DejavooPayData PayData(IPaymentItem item) => item.GetAdditionalData<DejavooPayData>();

        protected IPaymentItem Donation(int orderNumber, string typeName) =>
            Host.GetOrder(orderNumber).Donations.SingleOrDefault(item => item.Type.Name == typeName);

        public void Dispose()
        {
            Plugin?.Dispose();
            // The plug-in is disposed before the server is killed. WaitForExit makes sure the
            // process is gone before the next test picks a port.
            _spin?.Kill();
            _spin?.WaitForExit();
        }
    }
}
