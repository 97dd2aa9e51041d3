// Alrerel back-end stand-in: the command line, the in-process start for tests, and the route wiring.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Alrerel.Server
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var port = 5080;
            string seed = null;
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--seed")
                {
                    seed = args[i + 1];
                }
            }
            await using var server = await AlrerelServer.StartAsync(port, seed);
            Console.WriteLine($"Alrerel server stand-in listening on {server.BaseUrl} (environments: /cloud, /eu, /onprem). Ctrl+C stops it.");
            await server.WaitForShutdownAsync();
            return 0;
        }
    }

    public static class AlrerelServer
    {
        public static readonly string[] EnvironmentNames = { "cloud", "eu", "onprem" };

        // Starts the server on 127.0.0.1 (port 0: a free port) with the seed (null: seed.json beside the assembly).
        public static async Task<RunningServer> StartAsync(int port = 0, string seedPath = null)
        {
            var store = Store.Load(seedPath);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ApplicationName = typeof(AlrerelServer).Assembly.GetName().Name, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(k => k.Listen(IPAddress.Loopback, port));
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNameCaseInsensitive = true);
            var app = builder.Build();
            Map(app, store);
            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
            return new RunningServer(app, store, address.Replace("localhost", "127.0.0.1"));
        }

        private static void Map(WebApplication app, Store store)
        {
            app.MapGet("/", () => Page("Alrerel", "The Alrerel server stand-in. Environments: /cloud, /eu, /onprem."));
            app.MapGet("/about", () => Page("About Alrerel", "Alrerel keeps your people informed in an emergency: notifications, check-in, lookouts and SOS."));
            app.MapGet("/support", () => Page("Alrerel support", "Contact support@helpdesk.example or call +1 555 555 0100."));
            app.MapGet("/terms", () => Page("Terms of use", "Alrerel is provided as is, for emergency notification within your organisation."));
            foreach (var name in EnvironmentNames)
            {
                var env = store.Env(name);
                var open = app.MapGroup("/" + name).AddEndpointFilter(store.Gate);
                var secure = app.MapGroup("/" + name).AddEndpointFilter(store.Gate).AddEndpointFilter(async (context, next) =>
                {
                    var account = store.Authenticate(context.HttpContext, env, out var error);
                    if (account == null)
                    {
                        return Results.Text(error, "text/plain", statusCode: 401);
                    }
                    context.HttpContext.Items[typeof(Account)] = account;
                    return await next(context);
                });
                AccountEndpoints.Map(open, secure, store, env);
                NotificationEndpoints.Map(secure, store, env);
                DirectoryEndpoints.Map(secure, store, env);
                IncidentEndpoints.Map(open.MapGroup("/incident"), secure.MapGroup("/incident"), store, env);
            }
        }

        private static IResult Page(string title, string text) =>
            Results.Content($"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1><p>{text}</p></body></html>", "text/html");

        // Helpers the endpoint files share.
        public static Account Me(HttpContext http) => (Account)http.Items[typeof(Account)];

        public static IResult Fail(int status, string message) => Results.Text(message, "text/plain", statusCode: status);

        public static object Paged<T>(System.Collections.Generic.IEnumerable<T> all, int? start, int? max)
        {
            var list = all.ToList();
            var from = Math.Max(0, start ?? 0);
            return new { offset = from, totalResults = list.Count, items = list.Skip(from).Take(max is > 0 ? max.Value : 100).ToList() };
        }
    }

    public sealed class RunningServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        public RunningServer(WebApplication app, Store store, string baseUrl)
        {
            _app = app;
            Store = store;
            BaseUrl = baseUrl;
        }

        // e.g. http://127.0.0.1:54321; the app's ALREREL_SERVER.
        public string BaseUrl { get; }

        public int Port => new Uri(BaseUrl).Port;

        public Store Store { get; }

        public Task StopAsync() => _app.StopAsync();

        // Ends on Ctrl+C or SIGTERM.
        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
