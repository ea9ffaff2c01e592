using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LangTests
{
    public LangTests() => TestGame.Reset();

    [Fact]
    public void TextsFollowTheLanguageWithPlaceholdersFilled()
    {
        Assert.Equal("3 updates found", Lang.Get("updates_found", 3));
        Assert.Equal("no_such_key", Lang.Get("no_such_key"));
        Config.Language.Value = LanguageOption.French;
        Assert.Equal("3 mises à jour trouvées", Lang.Get("updates_found", 3));
        Config.Language.Value = LanguageOption.Russian;
        Assert.Equal("Найдено обновлений: 3", Lang.Get("updates_found", 3));
    }

    [Fact]
    public void GetLanguageGivesTheTwoLetterCodeAndEnglishForOtherValues()
    {
        var codes = new List<string>();
        foreach (LanguageOption option in new[] { LanguageOption.English, LanguageOption.French, LanguageOption.Russian, (LanguageOption)9 })
        {
            Config.Language.Value = option;
            codes.Add(Config.GetLanguage());
        }
        Assert.Equal(new[] { "en", "fr", "ru", "en" }, codes);
    }
}

public class ModsUITests
{
    public ModsUITests() => TestGame.Reset();

    [Fact]
    public void WithoutMainMenuTheButtonsFloatOnAnOverlayCanvas()
    {
        ModsUI.Initialize(null);
        TestGame.Frames();
        Assert.True(ModsUI.buttonInitialized && !ModsUI.isInitializing);
        Assert.Equal(RenderMode.ScreenSpaceOverlay, ModsUI.modButton.transform.parent.gameObject.GetComponent<Canvas>().renderMode);
        Assert.Same(ModsUI.modButton.transform.parent, ModsUI.incompatibleModsButton.transform.parent);
    }

    [Fact]
    public void WithMainMenuTheButtonsGoUnderIt()
    {
        var mainMenu = new GameObject("MainMenu", typeof(RectTransform));
        ModsUI.Initialize(null);
        TestGame.Frames(1);
        Assert.Same(mainMenu.transform, ModsUI.modButton.transform.parent);
        Assert.Same(mainMenu.transform, ModsUI.incompatibleModsButton.transform.parent);
    }

    [Fact]
    public void ModButtonShowsTheUpdatesAndCloseHidesThem()
    {
        ModsUI.Initialize(null);
        TestGame.Frames();
        TestGame.Click("UpdatesCheckerButton");
        Assert.Contains("✅ All mods are up to date", TestGame.Texts());
        TestGame.Click("CloseButton");
        Assert.False(ModsUI.modWindow.activeSelf);

        UpdatesChecker.updatesAvailable.Add(new ModUpdate { ModName = "Guns", CurrentVersion = "1.0", LatestVersion = "1.2" });
        TestGame.Click("UpdatesCheckerButton");
        Assert.Equal(new[] { "UPDATE CHECKER", "Incompatible Mods", "UPDATE CHECKER", "1 updates found", "Guns   Current version: 1.0   New version: 1.2", "Close" }, TestGame.Texts());
    }

    [Fact]
    public void IncompatibleModsButtonListsThemAndBackHidesThem()
    {
        UpdatesChecker.incompatibleMods.Add(new ModInfo { Name = "Cars", Version = "2.0", NexusID = -1 });
        ModsUI.Initialize(null);
        TestGame.Frames();
        TestGame.Click("IncompatibleModsButton");
        Assert.Contains("Cars   Version: 2.0   ⚠️ Missing NexusModID", TestGame.Texts());
        TestGame.Click("BackButton");
        Assert.False(ModsUI.incompatibleModsWindow.activeSelf);
    }
}
