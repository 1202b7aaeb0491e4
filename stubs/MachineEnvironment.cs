// Stand-in for the Windows machine environment, used off Windows, where Mono ignores
// EnvironmentVariableTarget.Machine. PathUpdate's calls reach this class in place of
// System.Environment and read and write the variable as a value of the registry key that
// holds the machine environment on Windows.
using System;
using Microsoft.Win32;

namespace PathUpdateCustomAction
{
    static class Environment
    {
        private const string machineEnvironmentKey = "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment";

        public static string GetEnvironmentVariable(string variable, EnvironmentVariableTarget target)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(machineEnvironmentKey))
            {
                // A Windows machine always has a Path; until this key holds one, the process's own
                // value stands for it (Windows names ignore case, so "Path" also finds PATH).
                return (string)key?.GetValue(variable)
                    ?? System.Environment.GetEnvironmentVariable(variable)
                    ?? System.Environment.GetEnvironmentVariable(variable.ToUpperInvariant());
            }
        }

        public static void SetEnvironmentVariable(string variable, string value, EnvironmentVariableTarget target)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(machineEnvironmentKey))
            {
                key.SetValue(variable, value);
            }
        }
    }
}
