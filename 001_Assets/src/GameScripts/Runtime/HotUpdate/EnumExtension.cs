/*
 * Builds translation keys for team and skin enums; a skin value packs the team into its hundreds
 * and the skin tier into the remainder.
 */
using Framework.Language;

public static class ETeamIdExtension
{
    public static string GetTranslatedName(this ETeamId teamId) =>
        Lang.T($"{ETranslateType.ETeamId}/{teamId}");
}

public static class ETeamSkinExtension
{
    /// <summary>
    /// Integer division drops the tier; for example, 1502 gives team 15.
    /// </summary>
    public static ETeamId ToTeamId(this ETeamSkin skin) => (ETeamId)((int)skin / 100);

    public static string ToSkinString(this ETeamSkin skin)
    {
        // For example, 1502 gives tier 2, which maps to "iii"; remainders above 2 throw.
        return ((int)skin % 100) switch
        {
            0 => "i",
            1 => "ii",
            2 => "iii",
            _ => throw new System.Exception("未知的皮肤等级"),
        };
    }
    
    public static string GetTranslatedName(this ETeamSkin skin) =>
        Lang.T($"{ETranslateType.ETeamId}/{ToTeamId(skin)}/{ToSkinString(skin)}");
}
