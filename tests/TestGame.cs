/*
 * Stands in for the game in tests: Reset wipes the scene, static UI and update state, mods and
 * saved preferences; Frames pumps coroutines; Click and Texts drive and read the UI.
 */
using System.IO;
using System.Linq;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host's part in the tests: a fresh scene and preferences, frames, clicks and the texts on screen.
/// </summary>
public static class TestGame
{
    public static void Reset()
    {
        foreach (Transform transform in Object.FindObjectsOfType<Transform>())
        {
            Object.Destroy(transform.gameObject);
        }
        // Nulled so that no reference to a destroyed object carries over into the next test.
        ModsUI.modButton = ModsUI.modWindow = ModsUI.incompatibleModsButton = ModsUI.incompatibleModsWindow = null;
        ModsUI.buttonInitialized = ModsUI.isInitializing = false;
        UpdatesChecker.updatesAvailable.Clear();
        UpdatesChecker.incompatibleMods.Clear();
        MelonMod.RegisteredMelons.Clear();
        if (Directory.Exists("UserData"))
        {
            Directory.Delete("UserData", true);
        }
        // Reloads the preferences after UserData is deleted, so nothing saved by an earlier test
        // is read.
        Config.Load();
    }

    public static void Frames(int count = 400)
    {
        for (int i = 0; i < count; i++)
        {
            MelonCoroutines.Process();
        }
    }

    /// <summary>
    /// GameObject.Find returns null when no active object has this name, so a missing button
    /// throws.
    /// </summary>
    public static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();

    public static string[] Texts() => Object.FindObjectsOfType<Text>().Select(text => text.text).ToArray();
}
