// Stand-in for the vendor's HTTP servers. The program's http:// URLs stay as they are; a process reaches
// this server through the proxy setting (http_proxy=http://127.0.0.1:PORT), so each request arrives here in
// proxy form and is routed by its path. Config files are served from the JSON files in Data/.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace VendorServer
{
    public static partial class VendorServerApp
    {
        public static string DataFolder => Path.Combine(AppContext.BaseDirectory, "Data");

        public static WebApplication Build(int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            MapPay(app);
            MapAnalytics(app);
            // Any other GET names a config file by its last path segment.
            app.MapGet("/{**path}", (string path) =>
            {
                var file = Path.Combine(DataFolder, Path.GetFileName(path ?? ""));
                return File.Exists(file) ? Results.File(file, "application/json") : Results.NotFound();
            });
            return app;
        }

        static partial void MapPay(WebApplication app);

        static partial void MapAnalytics(WebApplication app);

        public static Task Main(string[] args) => Build(args.Length > 0 ? int.Parse(args[0]) : 8080).RunAsync();
    }
}
