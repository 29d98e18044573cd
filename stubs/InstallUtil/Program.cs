// Stand-in for the setup host that runs an installer custom action, as installutil does on Windows;
// Mono's installutil can't. Usage: InstallUtil [/u] [/NAME=value ...] ASSEMBLY
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    class Program
    {
        static readonly string[] InstallSteps = { "OnBeforeInstall", "Install", "OnAfterInstall", "OnCommitting", "Commit", "OnCommitted" };
        static readonly string[] UninstallSteps = { "OnBeforeUninstall", "Uninstall", "OnAfterUninstall" };

        static void Main(string[] args)
        {
            // Context.LogMessage writes to the console; /NAME=value gives Parameters["NAME"] = value as given.
            InstallContext context = new InstallContext(null, new[] { "LogtoConsole=true" });
            foreach (string arg in args.Take(args.Length - 1).Where(a => a.StartsWith("/") && a.Contains("=")))
            {
                int equals = arg.IndexOf('=');
                context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
            }
            string[] steps = args.Contains("/u") ? UninstallSteps : InstallSteps;

            Assembly assembly = Assembly.LoadFrom(args.Last());
            foreach (Type type in assembly.GetExportedTypes().Where(t => typeof(Installer).IsAssignableFrom(t)))
            {
                RunInstallerAttribute runInstaller = type.GetCustomAttribute<RunInstallerAttribute>();
                if (runInstaller == null || !runInstaller.RunInstaller)
                {
                    continue;
                }
                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                IDictionary savedState = new Hashtable();
                foreach (string step in steps)
                {
                    type.GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Invoke(installer, new object[] { savedState });
                }
            }
        }
    }
}
