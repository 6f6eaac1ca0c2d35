/*
 * Describes one card: the prop it places, the space that prop's Building occupies, a direction and
 * a price offset. The maximum count and the price come from BuildManager's per-type FCardTypeInfo
 * when one exists, otherwise from the prop's own data.
 */
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

public class FCardInfo
{
    public int index = -1;
    public EPropId id = EPropId.none;
    public ESpace space = ESpace.none;
    //如果是temp rotate 占用的空间类型
    public ESpace tempSpace = ESpace.none;
    public bool bSingleUse = false;
    // for building growth ui
    public EDir dir = EDir.None;


    public int priceOffset = 0;
    /// <summary>
    /// space is read from the Building component on the prop's GameObject, and stays none when
    /// there is no such component.
    /// </summary>
    public FCardInfo(EPropId inId)
    {
        id = inId;
        Building building;
        if (PropManager.GetPropGO(id).TryGetComponent<Building>(out building))
            space = building.space;
    }

    /// <summary>
    /// Runs the constructor again, then overwrites space with this card's value. tempSpace and
    /// bTempRotatable are not copied and go back to their defaults.
    /// </summary>
    public FCardInfo Copy()
    {
        return new FCardInfo(this.id)
        {
            index = this.index,
            bSingleUse = this.bSingleUse,
            space = this.space,
            dir = this.dir,
            priceOffset = this.priceOffset,
            bForceRotatable = this.bForceRotatable,
        };
    }

    public bool bTempRotatable = false;
    public bool bForceRotatable = false;
    /// <summary>
    /// If GetRotateSpace maps the space to itself and the prop rotates in all directions, this
    /// returns false before the force and temp flags are checked. Otherwise either flag is enough,
    /// and PropManager decides the rest.
    /// </summary>
    public bool IsRotatable()
    {
        if (space == BuildManager.GetRotateSpace(space, false))
            if (PropManager.GetRotatableDir(id) == EDir.All)
                return false;

        if (bForceRotatable || bTempRotatable)
            return true;

        return PropManager.IsRotatable(id);
    }

    public int GetMaxNum()
    {
        if (BuildManager.Instance?.AllCardTypeInfo != null && BuildManager.Instance.GetCardTypeInfo(id, out var cardTypeInfo))
            return cardTypeInfo.GetMaxNum();

        return PropManager.GetProp(id).maxNum;
    }

    /// <summary>
    /// An offset of -999 or lower makes the card free; otherwise the offset is added to the type
    /// price, so 20 with -5 gives 15.
    /// </summary>
    public int GetCardPrice()
    {
        if (priceOffset <= -999)
            return 0;

        if (BuildManager.Instance?.AllCardTypeInfo != null && BuildManager.Instance.GetCardTypeInfo(id, out var cardTypeInfo))
            return cardTypeInfo.GetPrice() + priceOffset;

        return PropManager.GetProp(id).GetPrice() + priceOffset;
    }
}
