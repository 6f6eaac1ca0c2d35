/*
 * On begin, finds up to 40 colliders in a box at the skill circle and, if any are found, runs a
 * coroutine over them. Every servant hit that has a buff component gets a shield buff. Then up to
 * maxCount original servants that belong to a barrack get the duplicate buff, one every 0.2 s, and
 * their barrack's spawn event is subscribed. OnSvSpawn shields the next non-duplicate servant that
 * barrack spawns and then unsubscribes. Both buff descriptions are built lazily from duration and
 * inheritValue.
 */
using System.Collections.Generic;
using Framework.Physics;
using MEC;
using UnityEngine;

public class PlayerSkillReinforcement : PlayerSkillModAssembly
{
    public float duration;
    public float inheritValue;
    public int maxCount;
    private FBuffOvrdInfo _shieldBf;
    private FBuffOvrdInfo _duplicateBf;
    /// <summary>
    /// Built on first read and then cached, so changes to duration after that point do not reach
    /// it; the shield value is fixed at 2.5.
    /// </summary>
    public FBuffOvrdInfo ShieldBf
    {
        get
        {

            if (_shieldBf == null)
            {
                _shieldBf = new FBuffOvrdInfo
                {
                    id = EBuffId.basebf_addShield,
                    ovrdVal = 2.5f,
                    ovrdDuration = duration,
                };
            }

            return _shieldBf;
        }
    }
    public FBuffOvrdInfo DuplicateBf
    {
        get
        {

            if (_duplicateBf == null)
            {
                _duplicateBf = new FBuffOvrdInfo
                {
                    id = EBuffId.skbf_duplicate,
                    ovrdVal = inheritValue,
                    ovrdDuration = duration,
                };
            }

            return _duplicateBf;
        }
    }

    private Collider2D[] _cols = new Collider2D[40];

    public override void BeginSkill()
    {
        if (_cols == null)
        {
            _cols = new Collider2D[40];
        }
        int layerMask = 1082368;
        // Results are capped by the 40-slot buffer; count tells how many leading slots are valid,
        // and the coroutine reads nothing past it.
        int count = Physics2D.OverlapBoxNonAlloc(skillCircle.transform.position, range, 0f, _cols, layerMask);
        if (count == 0)
        {
            return;
        }

        _ = Timing.RunCoroutine(Duplicate(_cols, count));

        base.BeginSkill();
    }

    IEnumerator<float> Duplicate(Collider2D[] svCols, int count)
    {
        for (int i = 0; i < count; i++)
        {
            if (ShieldBf.ovrdVal > 0f && svCols[i].TryGetComponent(out Servant servant))
            {
                servant.GetComponent<BuffComponent>()?.AddBuff(ShieldBf);
            }
        }

        // j counts only servants that pass the checks, so colliders that are skipped do not use up
        // maxCount.
        for (int i = 0, j = 0; i < count && j < maxCount; i++)
        {
            if (svCols[i].TryGetComponent(out BuffComponent bfCpnt) && svCols[i].TryGetComponent(out Servant sv) && !sv.isDuplication && sv.barrack)
            {
                if (count == 1)
                {
                    bfCpnt.AddBuff(DuplicateBf);

                    sv.barrack.OnServantSpawn += OnSvSpawn;
                }

                bfCpnt.AddBuff(DuplicateBf);

                sv.barrack.OnServantSpawn += OnSvSpawn;
                j++;
                yield return Timing.WaitForSeconds(0.2f);
            }
        }
    }

    private void OnSvSpawn(Servant sv)
    {
        if (sv.isDuplication || !sv.barrack)
        {
            return;
        }

        sv.barrack.OnServantSpawn -= OnSvSpawn;

        if (ShieldBf.ovrdVal > 0f)
        {
            sv.GetComponent<BuffComponent>()?.AddBuff(ShieldBf);
        }
    }
}
