// Stand-in for installutil.exe: Mono's passes no /NAME=VALUE parameters to the installers.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        /// <summary>
        /// InstallUtil.exe [/NAME=VALUE ...] ASSEMBLY: runs Install, then Commit, of each installer
        /// class marked [RunInstaller(true)], with the parameters and "assemblypath" in its context.
        /// </summary>
        public static int Main(string[] args)
        {
            string path = args.LastOrDefault(a => !a.StartsWith("/") || File.Exists(a));
            if (path == null)
            {
                Console.Error.WriteLine("usage: InstallUtil.exe [/NAME=VALUE ...] ASSEMBLY");
                return 2;
            }
            path = Path.GetFullPath(path);
            var context = new InstallContext();
            foreach (string arg in args.Where(a => a != path && a.StartsWith("/") && a.Contains("=")))
                context.Parameters[arg.Substring(1, arg.IndexOf('=') - 1)] = arg.Substring(arg.IndexOf('=') + 1);
            context.Parameters["assemblypath"] = path;
            foreach (Type type in Assembly.LoadFrom(path).GetTypes().Where(t => typeof(Installer).IsAssignableFrom(t) && t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true))
            {
                var installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                var state = new Hashtable();
                installer.Install(state);
                installer.Commit(state);
                Console.WriteLine("Installed " + type.FullName + " from " + path);
            }
            return 0;
        }
    }
}
