// Stand-in for the game that hosts the mod, and for its player and screen. Run in a game folder, it
// creates the game's "MainMenu" canvas, loads Mods/*.dll through the loader stand-in, starts each mod
// and runs about 60 frames a second. A line typed on standard input names a GameObject whose Button it
// clicks; after each line it prints the texts of the active UI, indented by depth. It ends when
// standard input closes.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

new GameObject("MainMenu", typeof(RectTransform)).AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
foreach (string path in Directory.GetFiles("Mods", "*.dll"))
{
    MelonAssembly.Load(path);
}
MelonMod.RegisteredMelons.ForEach(mod => mod.OnInitializeMelon());

var typed = new BlockingCollection<string>();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;)
    {
        typed.Add(line);
    }
    typed.CompleteAdding();
}) { IsBackground = true }.Start();

while (!typed.IsCompleted)
{
    MelonMod.RegisteredMelons.ForEach(mod => mod.OnUpdate());
    MelonCoroutines.Process();
    MelonPreferences.Load();
    if (typed.TryTake(out string line, 16))
    {
        GameObject.Find(line.Trim())?.GetComponent<Button>()?.onClick.Invoke();
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            int depth = 0;
            for (Transform parent = text.transform.parent; parent != null; parent = parent.parent)
            {
                depth++;
            }
            Console.WriteLine(new string(' ', 2 * depth) + text.text);
        }
    }
}
