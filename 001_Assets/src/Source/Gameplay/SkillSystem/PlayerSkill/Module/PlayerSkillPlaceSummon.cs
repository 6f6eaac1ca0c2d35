/*
 * Summons props at random points around position every summonInterval while the skill runs. The
 * MEC coroutine is tied to skillEntity through CancelWith.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;


public class PlayerSkillPlaceSummon : PlayerSkillPlaceSkill
{
    public EPropId summonID;
    public float summonInterval;

    public Vector3 position;
    public GameObject skillEntity;
    private float summonTime;
    private CoroutineHandle summonHandle;

    public override void BeginSkill()
    {
        base.BeginSkill();
        summonHandle = Timing.RunCoroutine(Summon().CancelWith(skillEntity));
    }


    IEnumerator<float> Summon()
    {
        while (true)
        {
            // Offsets lie within half the range on each axis: range (4, 2) gives x in [-2, 2] and
            // y in [-1, 1].
            Vector3 summonPos = new Vector3(Random.Range(-range.x, range.x) * 0.5f,
                Random.Range(-range.y, range.y) * 0.5f, 0);
            GameManager.Instance.Spawn(PropManager.GetPropGO(summonID), summonPos + position);
            yield return Timing.WaitForSeconds(summonInterval);
        }
    }
}
