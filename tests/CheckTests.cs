using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using MelonLoader;
using Newtonsoft.Json;
using Xunit;

public class CheckTests
{
    internal static readonly string ApiUrl = StartNexusApi();

    public CheckTests()
    {
        TestGame.Reset();
        Directory.CreateDirectory("UserData/UpdatesChecker");
        Environment.SetEnvironmentVariable("NEXUS_API_URL", ApiUrl);
    }

    /// <summary>
    /// Starts the Nexus Mods API stand-in on a free loopback port and gives its address.
    /// </summary>
    private static string StartNexusApi()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string data = Path.GetTempFileName();
        File.WriteAllText(data, @"[{gameDomain:'schedule1',modId:1,version:'1.1.0'}, {gameDomain:'schedule1',modId:2,version:'1.1.9'},
            {gameDomain:'schedule1',modId:3,version:'1.0-BETA'}, {gameDomain:'schedule1',modId:4,version:'1.0-rc'}, {gameDomain:'other',modId:5,version:'9.0'}]");
        NexusApi.Start(port, data);
        return $"http://127.0.0.1:{port}/v2/graphql";
    }

    private class TestMod : MelonMod
    {
    }

    /// <summary>
    /// Registers a mod whose assembly declares the given NexusModID metadata, or none for null.
    /// </summary>
    internal static void Register(string name, string version, string nexusId)
    {
        var metadata = new CustomAttributeBuilder(typeof(AssemblyMetadataAttribute).GetConstructors()[0], new object[] { "NexusModID", nexusId });
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run, nexusId == null ? null : new[] { metadata });
        MelonMod.RegisteredMelons.Add(new TestMod { Info = new MelonInfoAttribute(typeof(TestMod), name, version), MelonAssembly = new MelonAssembly { Assembly = assembly } });
    }

    private static void Check()
    {
        var run = new UpdatesChecker().CheckForUpdatesCoroutine();
        while (run.MoveNext())
        {
            Thread.Sleep(5);
        }
    }

    [Fact]
    public void ModsBehindAreListedAndModsWithoutIdAreIncompatibleAndBothAreSaved()
    {
        Register("Guns", "1.0.0", "1");
        Register("Cars", "1.2.0", "2");
        Register("Hats", "1.0-beta", "3");
        Register("Boots", "1.0-beta", "4");
        Register("Maps", "1.0.0", "5");
        Register("Cats", "1.0.0", null);
        Register("Dogs", "1.0.0", "x1");
        Check();

        Assert.Equal(new[] { "Guns 1.0.0 1.1.0", "Boots 1.0-beta 1.0-rc" }, UpdatesChecker.updatesAvailable.Select(u => $"{u.ModName} {u.CurrentVersion} {u.LatestVersion}"));
        Assert.Equal(new[] { "Cats", "Dogs" }, UpdatesChecker.incompatibleMods.Select(m => m.Name));
        Assert.Equal(JsonConvert.SerializeObject(UpdatesChecker.updatesAvailable, Formatting.Indented), File.ReadAllText("UserData/UpdatesChecker/UpdateChecker.json"));
        Assert.Equal(JsonConvert.SerializeObject(UpdatesChecker.incompatibleMods, Formatting.Indented), File.ReadAllText("UserData/UpdatesChecker/incompatibles.json"));
    }

    [Fact]
    public void AnErrorStatusFindsNoUpdate()
    {
        Environment.SetEnvironmentVariable("NEXUS_API_URL", ApiUrl.Replace("/v2/graphql", "/elsewhere"));
        Register("Guns", "1.0.0", "1");
        Check();
        Assert.Empty(UpdatesChecker.updatesAvailable);
    }
}
