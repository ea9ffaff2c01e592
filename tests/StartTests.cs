using System;
using System.IO;
using System.Threading;
using MelonLoader;
using UnityEngine;
using Xunit;

public class StartTests
{
    public StartTests()
    {
        TestGame.Reset();
        Environment.SetEnvironmentVariable("NEXUS_API_URL", CheckTests.ApiUrl);
    }

    /// <summary>
    /// Starts the built mod as the game stand-in does and runs frames until its update check has ended.
    /// </summary>
    private static MelonMod StartMod()
    {
        new GameObject("MainMenu", typeof(RectTransform));
        MelonMod mod = MelonAssembly.Load(typeof(UpdatesChecker).Assembly.Location);
        mod.OnInitializeMelon();
        for (int frame = 0; frame < 1000 && !File.Exists("UserData/UpdatesChecker/UpdateChecker.json"); frame++)
        {
            TestGame.Frames(1);
            Thread.Sleep(5);
        }
        return mod;
    }

    [Fact]
    public void TheLoadedModBuildsItsButtonsAndChecksForUpdates()
    {
        CheckTests.Register("Guns", "1.0.0", "1");
        StartMod();
        Assert.Equal(new[] { "UPDATE CHECKER", "Incompatible Mods" }, TestGame.Texts());
        Assert.Contains("\"ModName\": \"Guns\"", File.ReadAllText("UserData/UpdatesChecker/UpdateChecker.json"));
    }

    [Fact]
    public void ALanguageChangeInThePreferencesRebuildsTheButtons()
    {
        MelonMod mod = StartMod();
        File.WriteAllText("UserData/MelonPreferences.cfg", "[UpdatesChecker_Settings]\nLanguage = \"Russian\"\n");
        MelonPreferences.Load();
        mod.OnUpdate();
        TestGame.Frames(1);
        Assert.Equal(new[] { "ПРОВЕРКА ОБНОВЛЕНИЙ", "Несовместимые моды" }, TestGame.Texts());
    }
}
