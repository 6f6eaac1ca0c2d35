/*
 * Tracks data for one card type: its base maximum count, an offset, counters, combat stats and a
 * list of buff overrides. Price and count offsets are summed from entries with the matching id,
 * and from the first matching sub entry of each FMultiBuffOvrdInfo. Each offset is truncated to
 * int before it is added.
 */
using System.Collections.Generic;
using UnityEngine;

public class FCardTypeInfo
{
    public EPropId id;

    public int originMaxNum;// 临时炮塔改为使用次数、总使用次数之类的数据 而不是直接修改这里
    public int maxNumOffset;// 直接修改减益最大放置数量
    public int getCount;
    public int getTimes;
    public int useCount;
    public int enchantCount;
    public float dmg;
    public float takeDmg;
    public float uptime;
    public int kill;

    public List<FBuffOvrdInfo> buffInfos = new List<FBuffOvrdInfo>();

    /// <summary>
    /// originMaxNum is read from the prop once, here.
    /// </summary>
    public FCardTypeInfo(EPropId inId)
    {
        id = inId;
        buffInfos = new List<FBuffOvrdInfo>();
        originMaxNum = PropManager.GetProp(id).maxNum;
    }

    public int GetPrice()
    {
        var buffOffset = 0;

        // A direct cardbf_priceOffset entry is counted without searching its sub entries.
        // Truncation means 2.9 adds 2 and -2.9 adds -2.
        foreach (var buffInfo in buffInfos)
        {
            if (buffInfo.id == EBuffId.cardbf_priceOffset)
                buffOffset += (int)buffInfo.ovrdVal;

            else if (buffInfo is FMultiBuffOvrdInfo && (buffInfo as FMultiBuffOvrdInfo).TryGetSubBuff(EBuffId.cardbf_priceOffset, out var subBuffInfo))
                buffOffset += (int)subBuffInfo.ovrdVal;
        }

        var price = PropManager.GetProp(id).GetPrice() + buffOffset;

        // For the assembly mercenary kind, each call rewrites buffInfos. Half of the player's
        // coins, floored, is spent on damage, range and health, and is added to the price. With
        // 101 coins exchangeVal is 50, giving incDmg 40, atkRange floor(50/5) = 10, maxHP 2.5 and
        // a price 50 higher.
        if (PropManager.IsSameKind(id, EPropId.pi_assemblyMercenary_i))
        {
            int exchangeVal = Mathf.FloorToInt(PlayerController.Instance.Coin.Value * 0.5f);

            // For each of the three ids, the first earlier entry with ovrdPossibility 1 is removed
            // before a new one is added, so repeated calls replace the previous set. The
            // priceOffset sum above is taken before this rewrite.
            var index = buffInfos.FindIndex(b => b.id == EBuffId.bf_incDmg && b.ovrdPossibility == 1);

            if (index >= 0)
                buffInfos.RemoveAt(index);


            index = buffInfos.FindIndex(b => b.id == EBuffId.bdgbf_atkRange && b.ovrdPossibility == 1);

            if (index >= 0)
                buffInfos.RemoveAt(index);


            index = buffInfos.FindIndex(b => b.id == EBuffId.bdgbf_maxHP && b.ovrdPossibility == 1);

            if (index >= 0)
                buffInfos.RemoveAt(index);


            buffInfos.Add(new FBuffOvrdInfo()
            {
                id = EBuffId.bf_incDmg,
                ovrdVal = exchangeVal * 0.8f,
                ovrdDuration = 999,
                ovrdPossibility = 1
            });

            buffInfos.Add(new FBuffOvrdInfo()
            {
                id = EBuffId.bdgbf_atkRange,
                ovrdVal = Mathf.Floor(exchangeVal / 5f),
                ovrdPossibility = 1
            });

            buffInfos.Add(new FBuffOvrdInfo()
            {
                id = EBuffId.bdgbf_maxHP,
                ovrdVal = (exchangeVal / 20f),
                ovrdPossibility = 1
            });

            price += exchangeVal;
        }
        return price;
    }

    /// <summary>
    /// Example: originMaxNum 3, maxNumOffset -1 and a buff offset of -5 sum to -3, which is clamped
    /// to 0.
    /// </summary>
    public int GetMaxNum()
    {
        var num = originMaxNum;

        var buffOffset = 0;
        foreach (var buffInfo in buffInfos)
        {
            if (buffInfo.id == EBuffId.cardbf_MaxNumOffset)
                buffOffset += (int)buffInfo.ovrdVal;

            else if (buffInfo is FMultiBuffOvrdInfo && (buffInfo as FMultiBuffOvrdInfo).TryGetSubBuff(EBuffId.cardbf_MaxNumOffset, out var subBuffInfo))
                buffOffset += (int)subBuffInfo.ovrdVal;
        }


        return Mathf.Max(0, num + maxNumOffset + buffOffset);
    }


}
