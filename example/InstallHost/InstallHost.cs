// Does the installer host's part, as InstallUtil or an MSI does on Windows: loads an assembly,
// creates each [RunInstaller(true)] Installer in it, sets its Context from the name=value
// arguments and runs one phase with the state kept in ASSEMBLY.InstallState, which install starts anew.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace InstallHost
{
    class Program
    {
        /// <summary>
        /// Exit codes: 2 for too few arguments, 1 for any exception while loading or running a
        /// phase, 0 otherwise.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: InstallHost.exe install|commit|rollback|uninstall ASSEMBLY [name=value ...]");
                return 2;
            }
            // The phase is lowercased so "Install" also matches, and the path is made absolute so
            // the state file sits beside the assembly, e.g. "plugin.dll" run from /tmp gives
            // "/tmp/plugin.dll.InstallState".
            string phase = args[0].ToLowerInvariant();
            string assemblyPath = Path.GetFullPath(args[1]);
            string statePath = assemblyPath + ".InstallState";
            string[] parameters = args.Skip(2).ToArray();
            BinaryFormatter formatter = new BinaryFormatter();
            IDictionary state = new Hashtable();
            // Install always starts with an empty dictionary, even when an old state file exists;
            // other phases load the saved one, or start empty when there is none.
            if (phase != "install" && File.Exists(statePath))
            {
                using (FileStream file = File.OpenRead(statePath))
                    state = (IDictionary)formatter.Deserialize(file);
            }

            Console.WriteLine(phase + " " + assemblyPath);
            try
            {
                // Every installer gets the same dictionary, so a value one stores is seen by those
                // after it in GetTypes order, and all are saved together.
                foreach (Type type in Assembly.LoadFrom(assemblyPath).GetTypes())
                {
                    RunInstallerAttribute runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                    if (type.IsAbstract || !typeof(Installer).IsAssignableFrom(type) || runInstaller == null || !runInstaller.RunInstaller)
                        continue;
                    Installer installer = (Installer)Activator.CreateInstance(type);
                    // Each installer gets its own context; the null first argument gives it no log
                    // file.
                    installer.Context = new InstallContext(null, parameters);
                    Console.WriteLine("  " + type.FullName);
                    switch (phase)
                    {
                        case "install": installer.Install(state); break;
                        case "commit": installer.Commit(state); break;
                        case "rollback": installer.Rollback(state); break;
                        case "uninstall": installer.Uninstall(state); break;
                        // An unknown phase throws only when a matching installer is found; with
                        // none, it reaches the save below.
                        default: throw new ArgumentException("unknown phase: " + phase);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception's type name and message are printed, and the return skips the
                // save, so the state file stays as it was before the run.
                Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
                return 1;
            }

            // Rollback and uninstall end the installation, so the state file is deleted; install
            // and commit overwrite it with the updated dictionary.
            if (phase == "rollback" || phase == "uninstall")
                File.Delete(statePath);
            else
                using (FileStream file = File.Create(statePath))
                    formatter.Serialize(file, state);
            return 0;
        }
    }
}
