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
        static void Main(string[] args)
        {
            // Context.LogMessage writes to the console; /NAME=value gives Parameters["NAME"] = value as given.
            InstallContext context = new InstallContext(null, new[] { "LogtoConsole=true" });
            foreach (string arg in args.Take(args.Length - 1).Where(a => a.StartsWith("/") && a.Contains("=")))
            {
                int equals = arg.IndexOf('=');
                context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
            }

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
                if (args.Contains("/u"))
                {
                    Run(installer, "Uninstall", savedState);
                }
                else
                {
                    Run(installer, "Install", savedState);
                    installer.Commit(savedState);
                }
            }
        }

        // Calls the step as installutil does. Mono's Installer.Install and Uninstall are empty, so
        // where the step calls its base method, this runs the hooks that .NET's would run.
        static void Run(Installer installer, string step, IDictionary savedState)
        {
            MethodInfo method = installer.GetType().GetMethod(step);
            byte[] il = method.GetMethodBody().GetILAsByteArray();
            bool callsBase = Enumerable.Range(0, il.Length - 4).Any(i => il[i] == 0x28 && il[i + 4] == 0x0A
                && method.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1)) == typeof(Installer).GetMethod(step));
            foreach (string name in new[] { "OnBefore" + step, step, "OnAfter" + step }.Where(name => callsBase || name == step))
            {
                typeof(Installer).GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(installer, new object[] { savedState });
            }
        }
    }
}
