/*
 * Tests TrustInstaller's registry writes under the key it names in its private static field, read
 * by reflection so the tests follow the class. Dispose deletes the whole key tree after every
 * test, and its false argument keeps it quiet when the key is absent. Test parallelization is off
 * for the assembly because both test classes change the same LocalMachine hive.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using InclusionListCustomActions;
using Microsoft.Win32;
using Xunit;

// Both classes change Mono's registry, so they run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TrustInstallerTests : IDisposable
{
    // The key that TrustInstaller names, read from the class itself.
    static readonly string PluginKey = (string)typeof(TrustInstaller)
        .GetField("msfRegKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    static TrustInstaller Installer(string argument) =>
        new TrustInstaller { Context = new InstallContext(null, new[] { argument }) };

    public void Dispose() => Registry.LocalMachine.DeleteSubKeyTree(PluginKey, false);

    [Fact]
    public void InstallWritesDirectoryAndUninstallDeletesOnlyThatValue()
    {
        // An unrelated value is seeded first, so the test can check that uninstall removes only
        // PluginDirectory and keeps the key and its other values.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PluginKey))
            key.SetValue("Other", "kept");
        var state = new Hashtable();
        Installer("pluginDirectory=/opt/plugins").Install(state);
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PluginKey))
            Assert.Equal("/opt/plugins", key.GetValue("PluginDirectory"));
        // Install records the directory under "pluginKey", which is what a later uninstall reads.
        Assert.Equal("/opt/plugins", state["pluginKey"]);

        Installer("pluginDirectory=/opt/plugins").Uninstall(state);
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PluginKey))
        {
            Assert.Null(key.GetValue("PluginDirectory"));
            Assert.Equal("kept", key.GetValue("Other"));
        }

        // An uninstall after the key was removed does not fail.
        Registry.LocalMachine.DeleteSubKeyTree(PluginKey);
        Installer("pluginDirectory=/opt/plugins").Uninstall(state);
    }

    [Theory]
    [InlineData("other=/opt/plugins")]
    [InlineData("pluginDirectory=")]
    public void InstallWithoutDirectoryLeavesRegistryAndState(string argument)
    {
        var state = new Hashtable();
        Installer(argument).Install(state);
        // Without a non-empty pluginDirectory, install must not even create the key and must store
        // nothing.
        Assert.Null(Registry.LocalMachine.OpenSubKey(PluginKey));
        Assert.False(state.Contains("pluginKey"));
    }

    [Fact]
    public void UninstallWithNothingSavedLeavesExistingKey()
    {
        // Close releases the handle right away; the key exists while the state lacks "pluginKey",
        // and uninstall must leave the key in place.
        Registry.LocalMachine.CreateSubKey(PluginKey).Close();
        Installer("pluginDirectory=/opt/plugins").Uninstall(new Hashtable());
        Assert.NotNull(Registry.LocalMachine.OpenSubKey(PluginKey));
    }
}
