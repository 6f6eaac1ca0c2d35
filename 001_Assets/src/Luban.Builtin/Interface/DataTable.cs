/*
 * Extends the partial DataTable class with static sprite tables keyed by EPropId and ETeamId.
 */
using Framework.Resource;

public static partial class DataTable
{
    public static ReferenceDict<EPropId, UnityEngine.Sprite> propSprites;
    public static ReferenceDict<ETeamId, UnityEngine.Sprite> teamSprites;
}
