// Stand-in for the outside nesting web service and its result storage: console entry point.
using System;
using System.Threading;

namespace NestingService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: NestingService.exe [port]");
                return 2;
            }
            var server = new NestingServer(port);
            server.Start();
            Console.WriteLine("Nesting service stand-in listening on " + server.BaseUrl);
            Console.WriteLine("POST <any path> with NestingJson; GET /nesting/<id> for the result.");
            Thread.Sleep(Timeout.Infinite); // runs until the process is killed
            return 0;
        }
    }
}
