// Stands in for the add-in's web service: the command line `ApiServer.exe --port N --data DIR --key KEY`.
using System;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string data = null, key = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--key": key = args[i + 1]; break;
                    default: data = key = null; i = args.Length; break;
                }
            }
            if (data == null || key == null || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: ApiServer.exe [--port N (0 = a free port)] --data DIR --key KEY");
                return 2;
            }

            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            using (var server = new Server(data, key) { Log = Console.Error })
            {
                server.Start(port);
                Console.WriteLine("listening on " + server.BaseUrl);
                Console.Out.Flush();
                done.WaitOne();
            }
            return 0;
        }
    }
}
