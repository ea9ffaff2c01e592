/*
 * Checks installed MelonLoader mods against their latest versions on the Nexus Mods API. At
 * startup it loads preferences, creates the UserData/UpdatesChecker folder, builds the UI and
 * starts a coroutine that runs the asynchronous check and polls it frame by frame. The check reads
 * each mod's NexusModID from assembly metadata and sends one GraphQL request for all valid IDs. It
 * collects mods that are behind into updatesAvailable and mods without a usable ID into
 * incompatibleMods. Both static lists are then saved as JSON and an open mod window is refreshed,
 * while OnUpdate rebuilds the UI whenever the language preference changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelonLoader;
using Newtonsoft.Json;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

[assembly: MelonInfo(typeof(UpdatesChecker), "UpdatesChecker", "1.1.0")]

public class UpdatesChecker : MelonMod
{
    private static readonly HttpClient client = new HttpClient();
    private const string API_URL = "https://api.nexusmods.com/v2/graphql";
    private const string CACHE_FILE = "UserData/UpdatesChecker/UpdateChecker.json";
    private const string INCOMPATIBLE_FILE = "UserData/UpdatesChecker/incompatibles.json";

    /// <summary>
    /// Each CheckForUpdates call clears this list at its start, so it is empty or partial while a
    /// check runs; it is written to CACHE_FILE afterwards.
    /// </summary>
    public static List<ModUpdate> updatesAvailable = new List<ModUpdate>();
    public static List<ModInfo> incompatibleMods = new List<ModInfo>();
    public static UpdatesChecker instance = null;
    private LanguageOption _lastLanguage;

    public override void OnInitializeMelon()
    {
        // Config.Load has to come first, because Lang.Get below reads Config.Language, which is
        // null until the entry is created.
        Config.Load();
        instance = this;
        _lastLanguage = Config.Language.Value;

        MelonLogger.Msg(Lang.Get("checking_updates"));

        // For the relative cache path this yields the UserData/UpdatesChecker folder under the
        // working directory. Both JSON files live there, so one CreateDirectory covers them, and
        // it does nothing if the folder already exists.
        if (Path.GetDirectoryName(CACHE_FILE) is string cacheDir)
        {
            Directory.CreateDirectory(cacheDir);
        }
        else
        {
            throw new InvalidOperationException("Invalid cache path");
        }

        ModsUI.Initialize(this);
        MelonCoroutines.Start(StartupUpdateCheck());
    }

    public override void OnUpdate()
    {
        if (Config.Language.Value != _lastLanguage)
        {
            MelonLogger.Msg($"Language changed: {_lastLanguage} -> {Config.Language.Value}. Reloading UI...");
            // The new value is stored before the teardown, so the rebuild happens once per change
            // and not on every later frame.
            _lastLanguage = Config.Language.Value;
            if (ModsUI.modWindow != null)
            {
                UnityEngine.Object.Destroy(ModsUI.modWindow);
                ModsUI.modWindow = null;
            }
            if (ModsUI.incompatibleModsWindow != null)
            {
                UnityEngine.Object.Destroy(ModsUI.incompatibleModsWindow);
                ModsUI.incompatibleModsWindow = null;
            }
            if (ModsUI.modButton != null)
            {
                UnityEngine.Object.Destroy(ModsUI.modButton);
                ModsUI.modButton = null;
            }
            if (ModsUI.incompatibleModsButton != null)
            {
                UnityEngine.Object.Destroy(ModsUI.incompatibleModsButton);
                ModsUI.incompatibleModsButton = null;
            }
            ModsUI.buttonInitialized = false;
            ModsUI.isInitializing = false;
            ModsUI.Initialize(this);
        }
    }

    private System.Collections.IEnumerator StartupUpdateCheck()
    {
        yield return CheckForUpdatesCoroutine();
        // CheckForUpdatesCoroutine has already saved on success, so this second save rewrites the same
        // lists. After a failure it still writes whatever the lists held.
        SaveCache();
        
        // This repeats the refresh from CheckForUpdatesCoroutine because that coroutine skips its
        // refresh when the check fails.
        if (ModsUI.modWindow?.activeSelf ?? false)
        {
            ModsUI.UpdateWindowContent();
        }
    }

    /// <summary>
    /// Adapts the async CheckForUpdates to MelonLoader coroutines. It starts the task and yields
    /// one frame at a time until the task completes, so the game thread is never blocked on the
    /// request. Only on success does it log the count, save and refresh; on failure it logs and
    /// ends.
    /// </summary>
    public System.Collections.IEnumerator CheckForUpdatesCoroutine()
    {
        Task task;
        try
        {
            task = CheckForUpdates();
        }
        catch (Exception ex)
        {
            MelonLogger.Error(Lang.Get("cache_error", ex.Message));
            yield break;
        }

        while (!task.IsCompleted)
        {
            yield return null;
        }

        if (task.Exception != null)
        {
            // task.Exception is an AggregateException, so the inner exception carries the actual
            // error message, with the wrapper's message as a fallback.
            MelonLogger.Error(Lang.Get("cache_error", task.Exception.InnerException?.Message ?? task.Exception.Message));
            yield break;
        }

        MelonLogger.Msg(Lang.Get("updates_found", updatesAvailable.Count));
        SaveCache();

        if (ModsUI.modWindow?.activeSelf ?? false)
        {
            ModsUI.UpdateWindowContent();
        }
    }

    public async Task CheckForUpdates()
    {
        updatesAvailable.Clear();
        var mods = GetInstalledMods();
        // One request covers every mod. A non-success status returns an empty map, so every mod
        // with an ID then reaches the invalid_api_response warning below. An exception thrown by
        // the request itself faults this task instead.
        var latestVersions = await FetchLatestVersions(mods);

        foreach (var mod in mods)
        {
            // Skip mods without a valid NexusModID
            if (mod.NexusID <= 0)
                continue;

            if (latestVersions.TryGetValue(mod.NexusID, out var latestVersion))
            {
                if (!IsUpToDate(mod.Version, latestVersion))
                {
                    updatesAvailable.Add(new ModUpdate
                    {
                        ModName = mod.Name,
                        CurrentVersion = mod.Version,
                        LatestVersion = latestVersion,
                    });
                }

                // The add-on's own entry logs its result whether it is up to date or behind.
                if (mod.Name == "UpdatesChecker")
                {
                    LogSelfCheckResult(mod.Version, latestVersion);
                }
            }
            else
            {
                MelonLogger.Warning(Lang.Get("invalid_api_response", mod.Name));
            }
        }
    }

    /// <summary>
    /// Returns a map from Nexus mod ID to the version string the API reports. Only mods with a
    /// positive NexusID are sent, all under the schedule1 game domain. If there are none, the
    /// request is still sent with an empty ids list.
    /// </summary>
    private async Task<Dictionary<int, string>> FetchLatestVersions(List<ModInfo> mods)
    {
        var ids = new List<Dictionary<string, object>>();
        foreach (var mod in mods)
        {
            if (mod.NexusID > 0)
            {
                ids.Add(new Dictionary<string, object>
                {
                    { "gameDomain", "schedule1" },
                    { "modId", mod.NexusID }
                });
            }
        }

        // GraphQL query for mods (legacy mods, but these IDs are Nexus mod IDs)
        string query = @"
            query legacyModsByDomain($ids: [CompositeDomainWithIdInput!]!) {
              legacyModsByDomain(ids: $ids) {
                nodes {
                  modId
                  version
                }
              }
            }
        ";

        var payload = new { query, variables = new { ids } };
        var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
        var response = await client.PostAsync(Environment.GetEnvironmentVariable("NEXUS_API_URL") ?? API_URL, content);
        
        if (!response.IsSuccessStatusCode)
        {
            MelonLogger.Error($"GraphQL request failed: {response.StatusCode}");
            return new Dictionary<int, string>();
        }

        var responseContent = await response.Content.ReadAsStringAsync();
        var data = JsonConvert.DeserializeObject<GraphQLModsResponse>(responseContent);
        var versions = new Dictionary<int, string>();
        // Any missing level of the reply, such as a body with no data, yields an empty map instead
        // of an exception.
        if (data?.data?.legacyModsByDomain?.nodes != null)
        {
            foreach (var node in data.data.legacyModsByDomain.nodes)
            {
                versions[node.modId] = node.version;
            }
        }
        return versions;
    }

    private void SaveCache()
    {
        try
        {
            File.WriteAllText(CACHE_FILE, JsonConvert.SerializeObject(updatesAvailable, Formatting.Indented));
            File.WriteAllText(INCOMPATIBLE_FILE, JsonConvert.SerializeObject(incompatibleMods, Formatting.Indented));
        }
        catch (Exception ex)
        {
            MelonLogger.Error(Lang.Get("cache_save_error", ex.Message));
        }
    }

    // Logs the update status of this mod itself
    private void LogSelfCheckResult(string current, string latest)
    {
        var status = IsUpToDate(current, latest) ? 
            "✓ Up to date" : $"⚠️ Update available: {current} → {latest}";
        
        MelonLogger.Msg("[Auto-Check] UpdatesChecker " + status);
    }

    /// <summary>
    /// Parses both strings as System.Version and reports up to date when current is at least
    /// latest. Example: "1.2" against "1.10" parses to minor 2 versus 10, so it is behind. "1.0"
    /// against "1.0.0" also counts as behind, because an absent build component sorts below 0. If
    /// either string fails to parse, such as "v1.2" or null, it falls back to case-insensitive text
    /// equality.
    /// </summary>
    private bool IsUpToDate(string current, string latest)
    {
        try
        {
            Version currentVersion = new Version(current);
            Version latestVersion = new Version(latest);
            return currentVersion >= latestVersion;
        }
        catch
        {
            return string.Equals(current, latest, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Builds the list sent to the API and refills incompatibleMods along the way. The entry for
    /// this mod is added only when this assembly carries a usable NexusModID, with its version
    /// fixed at "1.1.0" to match the MelonInfo attribute.
    /// </summary>
    private List<ModInfo> GetInstalledMods()
    {
        var modsInfo = new List<ModInfo>();
        incompatibleMods.Clear();
        int selfNexusId = GetSelfNexusId();
        if (selfNexusId > 0)
        {
            modsInfo.Add(new ModInfo
            {
                Name = "UpdatesChecker",
                Version = "1.1.0",
                NexusID = selfNexusId,
                IsCompatible = true
            });
        }
        foreach (MelonMod mod in RegisteredMelons)
        {
            if (mod.Info.Name == "UpdatesChecker") continue;
            int nexusId = GetNexusIdFromMod(mod);
            // Zero, negative values and the -1 returned for a missing or unparseable ID all count
            // as incompatible. Such mods stay in the returned list, but the API request and the
            // comparison loop skip them.
            bool isCompatible = nexusId > 0;
            var modInfo = new ModInfo
            {
                Name = mod.Info.Name,
                Version = mod.Info.Version,
                NexusID = nexusId,
                IsCompatible = isCompatible
            };
            modsInfo.Add(modInfo);
            if (!isCompatible)
            {
                incompatibleMods.Add(modInfo);
                MelonLogger.Warning($"[Incompatible] {mod.Info.Name} - No NexusModID");
            }
        }
        return modsInfo;
    }

    /// <summary>
    /// Finds the AssemblyMetadata attribute keyed NexusModID, in any letter case; the first match
    /// decides. It returns that attribute's integer value, or -1 when the value does not parse,
    /// when no such attribute exists, or when reflection throws.
    /// </summary>
    private int GetSelfNexusId()
    {
        try
        {
            foreach (var attr in Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                if (attr.Key.Equals("NexusModID", StringComparison.OrdinalIgnoreCase))
                {
                    if (int.TryParse(attr.Value, out int id))
                        return id;
                    else
                    {
                        MelonLogger.Error(Lang.Get("invalid_nexusid", "UpdateChecker", attr.Value ?? "null"));
                        return -1;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MelonLogger.Error(Lang.Get("cache_error", ex.Message));
        }
        return -1;
    }

    private int GetNexusIdFromMod(MelonMod mod)
    {
        try
        {
            foreach (var attr in mod.MelonAssembly.Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                if (attr.Key.Equals("NexusModID", StringComparison.OrdinalIgnoreCase))
                {
                    if (int.TryParse(attr.Value, out int id))
                        return id;
                    else
                    {
                        MelonLogger.Error(Lang.Get("invalid_nexusid", mod.Info.Name, attr.Value ?? "null"));
                        return -1;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MelonLogger.Error(Lang.Get("cache_error", ex.Message));
        }
        return -1;
    }
}

public class ModInfo
{
    public string Name { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public int NexusID { get; set; }
    public bool IsCompatible { get; set; }
}

public class ModUpdate
{
    public string ModName { get; set; } = string.Empty;
    public string CurrentVersion { get; set; } = string.Empty;
    public string LatestVersion { get; set; } = string.Empty;
}

/// <summary>
/// Mirrors the data.legacyModsByDomain.nodes[] shape of the GraphQL reply; the lowercase property
/// names match its keys.
/// </summary>
public class GraphQLModsResponse
{
    public GraphQLModsData data { get; set; }
}

public class GraphQLModsData
{
    public GraphQLLegacyModsByDomain legacyModsByDomain { get; set; }
}

public class GraphQLLegacyModsByDomain
{
    public List<GraphQLModNode> nodes { get; set; }
}

public class GraphQLModNode
{
    public int modId { get; set; }
    public string version { get; set; }
}
