/*
 * Tests PathUpdate's install, rollback and uninstall against the machine Path, held as the "Path"
 * value of the registry key that holds it on Windows. xUnit builds a new instance for every test,
 * so each test starts from the seeded "/usr/bin;/bin", and Dispose puts back what the constructor
 * found. Each phase runs on a fresh installer, and the phases share one Hashtable in place of the
 * host's saved state file.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
using PathUpdateCustomAction;
using Xunit;

// Seeds the machine Path in the registry key that holds it on Windows, and puts back what was there.
public class PathUpdateTests : IDisposable
{
    const string EnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
    const string SeededPath = "/usr/bin;/bin";
    /// <summary>
    /// Null here means no Path value existed before the test, and Dispose then removes the value
    /// instead of writing it back.
    /// </summary>
    readonly object foundPath;

    public PathUpdateTests()
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(EnvironmentKey))
        {
            foundPath = key.GetValue("Path");
            key.SetValue("Path", SeededPath);
        }
    }

    public void Dispose()
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(EnvironmentKey))
        {
            // Passing false makes DeleteValue quiet when the value is already gone.
            if (foundPath == null) key.DeleteValue("Path", false);
            else key.SetValue("Path", foundPath);
        }
    }

    static string MachinePath()
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(EnvironmentKey))
            return (string)key.GetValue("Path");
    }

    /// <summary>
    /// Builds the context from one name=value argument, as the host does from its command line.
    /// </summary>
    static PathUpdate Installer(string argument) =>
        new PathUpdate { Context = new InstallContext(null, new[] { argument }) };

    [Fact]
    public void InstallPrependsDirectoryAndRollbackWritesBackSavedPath()
    {
        var state = new Hashtable();
        Installer("pluginDirectory=/opt/plugins").Install(state);
        Assert.Equal("/opt/plugins;" + SeededPath, MachinePath());
        // Install must record the Path it found under "preinstallPath" and the directory under
        // "pluginDirectory", and Rollback must write the saved Path back exactly.
        Assert.Equal(SeededPath, state["preinstallPath"]);
        Assert.Equal("/opt/plugins", state["pluginDirectory"]);

        Installer("pluginDirectory=/opt/plugins").Rollback(state);
        Assert.Equal(SeededPath, MachinePath());
    }

    [Fact]
    public void InstallWithEmptyDirectoryLeavesPathAndState()
    {
        var state = new Hashtable();
        // An empty directory value must leave both the machine Path and the state dictionary
        // untouched.
        Installer("pluginDirectory=").Install(state);
        Assert.Equal(SeededPath, MachinePath());
        Assert.False(state.Contains("preinstallPath") || state.Contains("pluginDirectory"));
    }

    [Fact]
    public void UninstallTakesOutOnlyTheDirectoryInstallAdded()
    {
        // The directory already sits in the middle of Path, so after install and uninstall the
        // value must match character for character, with that middle entry kept.
        const string PathWithDirectory = "/usr/bin;/opt/plugins;/bin";
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(EnvironmentKey, true))
            key.SetValue("Path", PathWithDirectory);
        var state = new Hashtable();
        Installer("pluginDirectory=/opt/plugins").Install(state);
        Installer("pluginDirectory=/opt/plugins").Uninstall(state);
        Assert.Equal(PathWithDirectory, MachinePath());
    }
}
