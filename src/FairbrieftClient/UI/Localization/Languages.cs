/*
 * Interface languages with fixed values; Spanish is 0, so it is the default value.
 */
namespace FairbrieftClient.UI.Localization
{
    public enum Languages
    {
        [Description("LanguagesSpanish")]
        Spanish = 0,
        [Description("LanguagesGerman")]
        German = 1,
        [Description("LanguagesEnglish")]
        English = 2
    };
}
