// Stands in for the restaurant platform's API server and its loyalty API server: starts both on one
// loopback address (--urls, default http://127.0.0.1:5080), from seed.json beside the program.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace ApiServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var index = Array.IndexOf(args, "--urls");
            var url = index >= 0 && index + 1 < args.Length ? args[index + 1] : args.FirstOrDefault(a => a.StartsWith("--urls="))?.Substring(7);
            var app = ApiHost.Build(url ?? ApiHost.DefaultUrl);
            await app.StartAsync();
            Console.WriteLine("Loyalty and platform API stand-in listening on " + string.Join(", ", app.Urls));
            await app.WaitForShutdownAsync();
        }
    }
}
