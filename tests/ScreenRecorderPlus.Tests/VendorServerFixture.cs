using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace ScreenRecorderPlus.Tests
{
    /// <summary>
    /// Starts the vendor server stand-in on a free loopback port and points this process's proxy
    /// setting at it, as http_proxy does for a program run.
    /// </summary>
    public sealed class VendorServerFixture : IDisposable
    {
        public int Port { get; }
        private readonly WebApplication app;

        public VendorServerFixture()
        {
            Port = FreePort();
            app = VendorServer.VendorServerApp.Build(Port);
            app.StartAsync().GetAwaiter().GetResult();
            UseProxy(Port);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void UseProxy(int port)
        {
            var proxy = new WebProxy($"http://127.0.0.1:{port}");
            HttpClient.DefaultProxy = proxy;
            WebRequest.DefaultWebProxy = proxy;
        }

        public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>Tests that reach the stand-in run one after another, sharing one server.</summary>
    [CollectionDefinition("VendorServer")]
    public class VendorServerCollection : ICollectionFixture<VendorServerFixture> { }
}
