// Stand-in for the game: localized strings keep their key and English text.
namespace Mafi.Localization
{
    public readonly record struct LocStr(string Id, string TranslatedString)
    {
        public override string ToString() => TranslatedString;
    }

    /// <summary>A string with one parameter, {0}.</summary>
    public readonly record struct LocStr1(string Id, string TranslatedString)
    {
        public LocStrFormatted Format(string arg) => new LocStrFormatted(string.Format(TranslatedString, arg));
    }

    public readonly record struct LocStrFormatted(string Value);

    public static class Loc
    {
        public static LocStr Str(string id, string enText, string comment) => new LocStr(id, enText);
        public static LocStr1 Str1(string id, string enText, string comment) => new LocStr1(id, enText);
    }

    public static class LocalizationManager
    {
        public static LocStr CreateAlreadyLocalizedStr(string id, string text) => new LocStr(id, text);
    }
}
