/*
 * Adds one or two free single-use trap cards to the deck each time the skill begins. Cards are
 * drawn from a bag that holds every listed trap twice and is refilled only when it is empty, so no
 * trap is drawn more than twice per bag.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerSkillTrapDrawer : PlayerSkill
{
    public List<EPropId> pssbleTraps = new List<EPropId>();

    /// <summary>
    /// <para>double the probability of each trap</para>
    /// </summary>
    protected List<EPropId> randomBag = new List<EPropId>();
    public float twoCardPossibility;

    public override void BeginSkill()
    {
        int drawCardNum = PseudoRandomManager.GetPseudoResult(GetHashCode(), twoCardPossibility) ? 2 : 1;

        for (int i = 0; i < drawCardNum; i++)
        {
            if (randomBag == null)
            {
                randomBag = new List<EPropId>();
            }

            if (randomBag.Count <= 0)
            {
                randomBag.AddRange(pssbleTraps);
                randomBag.AddRange(pssbleTraps);
            }

            FCardInfo info = new FCardInfo(randomBag.RemoveRandom());
            info.bSingleUse = true;
            // The price offset is lowered by the card's own price; for example, a card priced 30
            // with offset 0 gets −30.
            info.priceOffset -= info.GetCardPrice();
            GameManager.Instance.SceneManager_TD.AddCardToDeck(info, 1, 0);
        }

        base.BeginSkill();
    }
}
