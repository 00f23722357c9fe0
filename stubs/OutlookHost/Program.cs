// Stand-in for starting Outlook with the add-in: OutlookHost.exe <path to OutlookAddIn_VSTO.dll> <mailbox dir>.
using System;
using System.IO;
using System.Reflection;

namespace OutlookHost
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: OutlookHost.exe <path to OutlookAddIn_VSTO.dll> <mailbox dir>");
                return 2;
            }
            // As VSTO does, the add-in runs with its own <dll>.config as the application configuration file.
            var config = Path.GetFullPath(args[0]) + ".config";
            if (!string.Equals(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, config, StringComparison.Ordinal))
            {
                var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
                return AppDomain.CreateDomain("OutlookAddIn_VSTO", null, setup).ExecuteAssembly(Assembly.GetExecutingAssembly().Location, args);
            }
            using (var host = Host.Start(args[0], args[1]))
                System.Windows.Forms.Application.Run(host.Window);
            return 0;
        }
    }
}
