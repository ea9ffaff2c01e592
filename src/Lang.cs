/// <summary>
/// Returns user-facing strings in the language chosen in Config, each a composite format template
/// filled from the caller's arguments. French and Russian have their own tables, and every other
/// language value uses the English table. A key missing from the chosen table comes back unchanged
/// as the text, so a mistyped key shows up as itself rather than throwing. Config.Load must have
/// run first, because the lookup reads Config.Language.Value.
/// </summary>
public static class Lang
{
    /// <summary>
    /// The args fill the {0} and {1} placeholders in order. Callers must pass at least as many
    /// arguments as the template has placeholders, or string.Format throws FormatException:
    /// Get("updates_found") with no arguments fails, while extra arguments are ignored.
    /// </summary>
    public static string Get(string key, params object[] args)
    {
        // Picks a table by language first and then the key inside it. The preference is read on
        // every call, so a language change shows up in the next string fetched without any reload
        // here.
        string text = Config.Language.Value switch
        {
            LanguageOption.French => key switch
            {
                "update_checker" => "UPDATE CHECKER",
                "all_up_to_date" => "✅ Tous les mods sont à jour",
                "updates_found" => "{0} mises à jour trouvées",
                "first_launch" => "Premier lancement - Vérification des mises à jour...",
                "checking_updates" => "Vérification des mises à jour...",
                "main_menu_not_found" => "Menu principal introuvable - Bouton flottant utilisé",
                "cache_loaded" => "Cache chargé : {0} mises à jour enregistrées",
                "empty_cache" => "Cache vide ou invalide - Réinitialisation",
                "cache_error" => "Erreur lecture cache : {0}",
                "cache_save_error" => "Erreur sauvegarde cache : {0}",
                "rate_limit" => "Limite API atteinte - Pause de 60s",
                "http_code" => "{0} - Code HTTP {1}",
                "invalid_api_response" => "{0} - Réponse API invalide",
                "error_mod" => "Erreur {0}: {1}",
                "no_nexusid" => "{0} - Aucun NexusModID trouvé",
                "invalid_nexusid" => "Format NexusID invalide dans {0}: {1}",
                "current_version" => "Version actuelle",
                "new_version" => "Nouvelle version",
                "version" => "Version",
                "missing_nexusmodid" => "⚠️ NexusModID Manquant",
                "back" => "Retour",
                "close" => "Fermer",
                "incompatible_mods" => "Incompatible Mods",
                _ => key
            },

            LanguageOption.Russian => key switch
            {
                "update_checker" => "ПРОВЕРКА ОБНОВЛЕНИЙ",
                "all_up_to_date" => "✅ Все моды обновлены",
                "updates_found" => "Найдено обновлений: {0}",
                "first_launch" => "Первый запуск - проверка обновлений...",
                "checking_updates" => "Проверка обновлений...",
                "main_menu_not_found" => "Главное меню не найдено - используется плавающая кнопка",
                "cache_loaded" => "Кэш загружен: {0} обновлений сохранено",
                "empty_cache" => "Пустой кэш - сброс",
                "cache_error" => "Ошибка чтения кэша: {0}",
                "cache_save_error" => "Ошибка сохранения кэша: {0}",
                "rate_limit" => "Лимит API - пауза 60 секунд",
                "http_code" => "{0} - HTTP код {1}",
                "invalid_api_response" => "{0} - Некорректный ответ API",
                "error_mod" => "Ошибка {0}: {1}",
                "no_nexusid" => "{0} - NexusModID не найден",
                "invalid_nexusid" => "Некорректный NexusID в {0}: {1}",
                "current_version" => "Текущая версия",
                "new_version" => "Новая версия",
                "version" => "версия",
                "missing_nexusmodid" => "⚠️ Отсутствует NexusModID",
                "back" => "Назад",
                "close" => "Закрыть",
                "incompatible_mods" => "Несовместимые моды",
                _ => key
            },

            _ => key switch
            {
                "update_checker" => "UPDATE CHECKER",
                "all_up_to_date" => "✅ All mods are up to date",
                "updates_found" => "{0} updates found",
                "first_launch" => "First Launch - Checking for Updates...",
                "checking_updates" => "Checking for updates...",
                "main_menu_not_found" => "MainMenu not found - Fallback on floating button",
                "cache_loaded" => "Cache loaded : {0} saved updates",
                "empty_cache" => "Empty or Invalid Cache - Reset",
                "cache_error" => "Cache read error : {0}",
                "cache_save_error" => "Cache save error : {0}",
                "rate_limit" => "API rate limit reached - 60s pause",
                "http_code" => "{0} - HTTP Code {1}",
                "invalid_api_response" => "{0} - Invalid API response",
                "error_mod" => "Error {0}: {1}",
                "no_nexusid" => "{0} - No NexusModID found",
                "invalid_nexusid" => "Invalid NexusID format in {0}: {1}",
                "current_version" => "Current version",
                "new_version" => "New version",
                "version" => "Version",
                "missing_nexusmodid" => "⚠️ Missing NexusModID",
                "back" => "back",
                "close" => "Close",
                "incompatible_mods" => "Incompatible Mods",
                _ => key
            }
        };
        // Example: with English selected, Get("http_code", "MyMod", 404) picks "{0} - HTTP Code
        // {1}" and returns "MyMod - HTTP Code 404". With Russian selected, Get("updates_found", 3)
        // returns "Найдено обновлений: 3". An unknown key is also passed to Format, so a key
        // containing braces would be parsed as a template.
        return string.Format(text, args);
    }
}
