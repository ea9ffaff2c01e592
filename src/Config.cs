/*
 * Registers a MelonLoader preferences category with one language entry that defaults to English;
 * both properties stay null until Load runs.
 */
using MelonLoader;

public static class Config
{
    public static MelonPreferences_Category Category { get; private set; }
    public static MelonPreferences_Entry<LanguageOption> Language { get; private set; }

    public static void Load()
    {
        Category = MelonPreferences.CreateCategory("UpdatesChecker_Settings", "Updates Checker");
        Language = Category.CreateEntry<LanguageOption>(
            "Language",
            LanguageOption.English,
            "Language",
            "UI Language (English/French/Russian)"
        );
    }

    /// <summary>
    /// Maps the choice to a two-letter code; any other enum value falls back to "en".
    /// </summary>
    public static string GetLanguage()
    {
        return Language.Value switch
        {
            LanguageOption.English => "en",
            LanguageOption.French => "fr",
            LanguageOption.Russian => "ru",
            _ => "en"
        };
    }
}
