// Stand-in for the content server: serves a folder's static files over HTTP on 127.0.0.1 and answers proxy-form requests (GET http://content.example/draw/x.xml, from a client whose http_proxy points here), mapping the URL's path to the folder (/draw/x.xml -> FOLDER/draw/x.xml).
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace ContentServer
{
    public static class Server
    {
        static WebApplication app;

        public static int Start(string folder, int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            app = builder.Build();
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Path.GetFullPath(folder)),
                ServeUnknownFileTypes = true,
                DefaultContentType = "application/octet-stream"
            });
            app.StartAsync().Wait();
            var addresses = ((IApplicationBuilder)app).ServerFeatures.Get<IServerAddressesFeature>().Addresses;
            return new Uri(addresses.First()).Port;
        }

        public static void Main(string[] args)
        {
            int port = Start(args[0], int.Parse(args[1]));
            Console.WriteLine("ContentServer: serving " + args[0] + " on 127.0.0.1:" + port);
            app.WaitForShutdownAsync().Wait(); // until SIGTERM or Ctrl+C
        }
    }
}
