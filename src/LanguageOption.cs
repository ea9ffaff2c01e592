/// <summary>
/// The UI languages that the Language preference offers.
/// </summary>
public enum LanguageOption
{
    English,
    French,
    Russian
}
