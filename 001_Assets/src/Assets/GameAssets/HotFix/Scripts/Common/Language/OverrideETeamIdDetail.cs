/*
 * Gives team values item-style text by wrapping the team's translated name from DetailUtils.Name
 * into a Lang.TF format. The name and the description each have their own term and a built-in
 * fallback format.
 */
using System;
using Framework.Language;


public class OverrideETeamIdDetail : OverrideEnumDetail
{
    public override bool CanOverride(Enum target)
    {
        return target is ETeamId;
    }

    public override string GetName(Enum target)
    {
        var termName = Lang.TF("ETeamId/itemName", "{0}契约", DetailUtils.Name(target));
        return termName;
    }

    public override string GetInfo(Enum target)
    {
        var infoTermName = Lang.TF("ETeamId/itemInfo", "获得{0}契约后即可解锁相对应小队", DetailUtils.Name(target));
        return infoTermName;
    }
}
