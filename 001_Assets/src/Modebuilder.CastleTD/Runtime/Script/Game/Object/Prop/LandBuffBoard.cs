/*
 * Applies a configured buff to buffable objects that enter a child trigger area once the building
 * is established, and takes it back when they leave, die or the board is disabled.
 * LandBuffDetector forwards trigger events to OnColEnter and OnColExit. affectingDict records
 * which buffs this board put on which target, so they can be removed later. Establishing sizes and
 * places the detector, toggles it for a frame to catch objects already inside, and spawns a
 * floating buff icon. An optional second button raises the buff value for coins and reapplies the
 * buff to current targets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Spine.Unity;
using Spine;
using I2.Loc;
using DG.Tweening;

public class LandBuffBoard : Interactable
{
    [Tooltip("范围")] public float range = 2;
    /// <summary>
    /// Values below 999 cap how many targets are buffed at once; 999 or more means no cap.
    /// </summary>
    [Tooltip("影响数量，基建类的999")] public int affectNum = 999;
    /// <summary>
    /// When true, the detector is centred on the land the building stands on rather than on the
    /// building.
    /// </summary>
    public bool bCoverLand = false;
    /// <summary>
    /// Stacking mode: with N targets tracked, each target carries N copies of the buff.
    /// </summary>
    public bool bStackByBd = false;
    [SerializeField] protected GameObject bfIndicator;
    [SerializeField] protected Vector3 bfIndicatorOffset;
    /// <summary>
    /// Maps each target transform to the buffs this board added to it; this is the only record used
    /// to remove them.
    /// </summary>
    protected Dictionary<Transform, List<FBuff>> affectingDict = new Dictionary<Transform, List<FBuff>>();
    protected LandBuffDetector detector;
    public LayerMask AffectLayers;
    /// <summary>
    /// When true, targets keep their buffs after leaving the area.
    /// </summary>
    public bool bKeepOnExit = false;
    public FBuffOvrdInfo ovrdInfo = null;
    public bool canUpgrade = false;
    /// <summary>
    /// Added to the buff value on each upgrade for add and pctgAdd buffs.
    /// </summary>
    public float bfValOffset = 0;
    /// <summary>
    /// Multiplied into the buff value on each upgrade for pctgMultiply buffs.
    /// </summary>
    public float bfValScale = 0;
    public int ugPrice = 10;
    protected Building thisBuilding;
    private GameObject _spawnedBfIndicator;

    #region Event Func
    public override void OnEnable()
    {
        base.OnEnable();
        if (!thisBuilding)
        {
            thisBuilding = GetComponent<Building>();
        }
        if (affectingDict == null)
        {
            affectingDict = new Dictionary<Transform, List<FBuff>>();
        }
        thisBuilding.OnEstablished += OnEstablished;
        // Building.OnBdUnestablished is static and fires for every building, so the handler
        // filters by id.
        Building.OnBdUnestablished += OnBdUnestablished;
    }

    protected void OnEstablished()
    {
        if (!detector)
        {
            // Inactive children are included because the detector may be switched off at this
            // point.
            detector = GetComponentInChildren<LandBuffDetector>(true);
        }
        if (bCoverLand)
        {
            if(thisBuilding.OnLand!=null)
                detector.transform.position = thisBuilding.OnLand.CenterPos;
        }
        // The scale is twice the range; for example, range 2 gives a scale of 4.
        detector.transform.localScale = Vector2.one * 2 * range;
        // Clearing the handlers before adding them keeps a repeated establish from leaving
        // duplicate subscriptions.
        detector.OnColEnter = null;
        detector.OnColEnter += OnColEnter;
        detector.OnColExit = null;
        detector.OnColExit += OnColExit;
        // Switching the detector off and back on a frame later makes the trigger report objects
        // already inside the area as new entries.
        detector.gameObject.SetActive(false);
        UpdateEx.NextFrameRun(() => {
            detector.gameObject.SetActive(true);
        });
        var gameMgr = GameManager.Instance;
        var uiMgr = UIManager.Instance;
        if (bfIndicator != null)
        {
            var pos = transform.position + bfIndicatorOffset;
            // The indicator is parented to the world-space UI canvas and shows the icon returned
            // by GetImg.
            _spawnedBfIndicator = gameMgr.Spawn(bfIndicator, pos, uiMgr.WorldUICanvas.transform).gameObject;
            var sr = _spawnedBfIndicator.GetComponent<SpriteRenderer>();
            sr.sprite = GetImg();
            var dot= _spawnedBfIndicator.GetComponent<DOTweenAnimation>();
            dot.CreateTween(true, true);
        }
    }

    protected void OnBdUnestablished(Building bd)
    {
        // Reacts only when this board's own building is unestablished.
        if (thisBuilding && bd.id == thisBuilding.id && detector)
        {
            detector.gameObject.SetActive(false);
            UpdateEx.NextFrameRun(() =>
            {
                detector.gameObject.SetActive(true);
            });
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Strips every buff this board added from targets that still exist, then forgets all of
        // them.
        foreach (var pBuff in affectingDict)
        {
            if (pBuff.Key)
            {
                foreach (var buff in pBuff.Value)
                {
                    pBuff.Key.GetComponent<BuffComponent>()?.RemoveBuff(buff);
                }
            }
        }
        affectingDict.Clear();
        if (!detector)
        {
            detector = GetComponentInChildren<LandBuffDetector>();
        }
        if (thisBuilding)
        {
            thisBuilding.OnEstablished -= OnEstablished;
        }
        Building.OnBdUnestablished -= OnBdUnestablished;
        detector.OnColEnter -= OnColEnter;
        detector.OnColExit -= OnColExit;
        if (_spawnedBfIndicator != null)
        {
            GameManager.Instance.Despawn(_spawnedBfIndicator.transform);
            _spawnedBfIndicator = null;
        }
    }

    protected virtual void OnColEnter(Collider2D collision)
    {
        if (affectNum < 999)
        {
            // Once the cap is reached, new entries are ignored. OnColExit toggles the collider so
            // those objects can enter again later.
            if (affectingDict.Count >= affectNum) return;
        }
        // A target needs a BuffComponent and a layer in AffectLayers, and each target is tracked
        // only once.
        if (collision.GetComponent<BuffComponent>() && AffectLayers.Contains(collision.gameObject.layer) && !affectingDict.ContainsKey(collision.transform))
        {
            // Buildings whose inCard is null are skipped.
            if (collision.GetComponent<Building>() && collision.GetComponent<Building>().inCard == null)
            {
                return;
            }
            // The entry is added before the buff so the stacking loop below includes it. It is
            // removed again if no buff results.
            affectingDict.AddOrDiscard(collision.transform, new List<FBuff>());

            if (collision.GetComponent<HPComponent>())
            {
                var hp = collision.GetComponent<HPComponent>();
                // If the target dies, OnAffectedDie removes its buffs.
                hp.OnDie += OnAffectedDie;
            }
            FHitInfo hitInfo = new FHitInfo() { sender = transform };
            var bf = collision.GetComponent<BuffComponent>()?.AddBuff(ovrdInfo, hitInfo);
            if (bf != null)
            {
                affectingDict[collision.transform].Add(bf);

                // Keeps N buffs per target when N targets are tracked: the newcomer gets N - 1
                // extra copies and every other target gets one more. For example, with two tracked
                // and a third entering, the third gets 1 + 2 = 3 and the other two go from 2 to 3.
                if (bStackByBd)
                {
                    int iKeyAddTime = 1;
                    foreach (var pBuff in affectingDict)
                    {
                        if (pBuff.Key == collision.transform)
                        {
                            iKeyAddTime = affectingDict.Count - 1;
                        }
                        else
                        {
                            iKeyAddTime = 1;
                        }
                        for (int i = 0; i < iKeyAddTime; i++)
                        {
                            pBuff.Value.Add(pBuff.Key.GetComponent<BuffComponent>().AddBuff(ovrdInfo, hitInfo));
                        }
                    }
                }
            }
            else
            {
                affectingDict.Remove(collision.transform);
            }
        }
    }

    protected virtual void OnAffectedDie(FHitInfo info)
    {
        if (info.reciever && affectingDict.ContainsKey(info.reciever.transform) && info.reciever.GetComponent<HPComponent>())
        {
            var hp = info.reciever.GetComponent<HPComponent>();
            hp.OnDie -= OnAffectedDie;
            // Every target loses one stacked copy, including the dying one, before the dying
            // target's remaining buffs are removed.
            if (bStackByBd)
            {
                foreach (var pBuff in affectingDict)
                {
                    pBuff.Key.GetComponent<BuffComponent>().RemoveBuff(pBuff.Value.RemoveFirst());
                }
            }

            foreach (var bf in affectingDict[info.reciever])
            {
                info.reciever.GetComponent<BuffComponent>().RemoveBuff(bf);
            }
            affectingDict.Remove(info.reciever);
        }
    }

    protected virtual void OnColExit(Collider2D collision)
    {
        if (affectingDict.ContainsKey(collision.transform) && !bKeepOnExit)
        {
            // Removes one stacked copy from every target, so those that remain hold N - 1 each.
            if (bStackByBd)
            {
                foreach (var pBuff in affectingDict)
                {
                    pBuff.Key.GetComponent<BuffComponent>().RemoveBuff(pBuff.Value.RemoveFirst());
                }
            }

            foreach (var bf in affectingDict[collision.transform])
            {
                collision.GetComponent<BuffComponent>().RemoveBuff(bf);
            }
            affectingDict.Remove(collision.transform);
            // With a cap in place, toggling the detector collider lets objects already waiting
            // inside enter now that a slot is free.
            if (affectNum < 999)
            {
                detector.GetComponent<Collider2D>().enabled = false;
                detector.GetComponent<Collider2D>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Removes each target's buffs and applies fresh ones from the current ovrdInfo, so an upgraded
    /// value reaches objects already inside.
    /// </summary>
    private void ReaddBuff()
    {
        foreach (var key in affectingDict.Keys)
        {
            foreach (var bf in affectingDict[key])
            {
                key.GetComponent<BuffComponent>().RemoveBuff(bf);
            }
            affectingDict[key].Clear();
            FHitInfo hitInfo = new FHitInfo() { sender = transform };
            var bff = key.GetComponent<BuffComponent>()?.AddBuff(ovrdInfo, hitInfo);
            if (bff != null)
            {
                affectingDict[key].Add(bff);

                if (bStackByBd)
                {
                    int iKeyAddTime = 1;
                    foreach (var pBuff in affectingDict)
                    {
                        if (pBuff.Key == key)
                        {
                            iKeyAddTime = affectingDict.Count - 1;
                        }
                        for (int i = 0; i < iKeyAddTime; i++)
                        {
                            pBuff.Value.Add(pBuff.Key.GetComponent<BuffComponent>().AddBuff(ovrdInfo, hitInfo));
                        }
                    }
                }
            }
        }
    }
    #endregion
    #region API Func
    /// <summary>
    /// 获取交互按钮数量
    /// </summary>

    public override int GetBtnNum()
    {
        // A second button, for upgrading, appears only when canUpgrade is set.
        if (canUpgrade)
        {
            return 2;
        }
        return base.GetBtnNum();
    }

    /// <summary>
    /// 获取交互实体
    /// </summary>
    public override Prop GetProp(Transform btn = null)
    {
        // When a building is present, interaction refers to it rather than to this component.
        if (thisBuilding)
        {
            return thisBuilding;
        }
        return base.GetProp(btn);
    }

    /// <summary>
    /// 获取交互价格
    /// </summary>
    public override int GetPrice(Transform btn = null)
    {
        // Buttons are told apart by their parent's sibling index: 0 applies the buff and 1
        // upgrades it. btn is dereferenced here, so callers must pass it.
        if (btn.parent.GetSiblingIndex() == 1 && canUpgrade)
        {
            return ugPrice;
        }
        return base.GetPrice(btn);
    }

    /// <summary>
    /// 获取交互图标，默认为本身图标
    /// </summary>
    public override Sprite GetImg(Transform btn = null)
    {
        // Uses the buff's own icon when a buff id is set and the game manager exists.
        if (ovrdInfo.id != EBuffId.none && GameManager.Instance)
        {
            var buff = BuffManager.Instance.GetBuffById(ovrdInfo.id);
            if (buff.icon)
            {
                return buff.icon;
            }
        }
        return base.GetImg(btn);
    }

    /// <summary>
    /// 获取交互信息
    /// </summary>
    public override string GetInfo(Transform btn = null)
    {
        if (ovrdInfo.id != EBuffId.none && GameManager.Instance && btn.parent.GetSiblingIndex() == 0)
        {
            // The displayed value is written to the clone, not to the buff looked up from
            // BuffManager.
            var buff = BuffManager.Instance.GetBuffById(ovrdInfo.id).Clone();
            buff.val = ovrdInfo.ovrdVal;
            return buff.GetTranslatedInfo();
        }
        if (btn.parent.GetSiblingIndex() == 1 && canUpgrade)
        {
            // Upgrade text shows percent buffs as percentages with up to one decimal: pctgAdd 0.15
            // shows 15, and pctgMultiply 0.8 shows |100 - 80| = 20.
            string val = ovrdInfo.ovrdVal.ToString();
            if (BuffManager.GetBuffByInfo(ovrdInfo).modifyType == FBuff.ModifyType.pctgAdd)
            {
                val = (ovrdInfo.ovrdVal * 100).ToString("0.#");
            }
            if (BuffManager.GetBuffByInfo(ovrdInfo).modifyType == FBuff.ModifyType.pctgMultiply)
            {
                val = Mathf.Abs(100 - ovrdInfo.ovrdVal * 100).ToString("0.#");
            }
            return string.Format(base.GetInfo(btn), val);
        }
        return base.GetInfo(btn);
    }

    /// <summary>
    /// 交互时触发函数
    /// </summary>
    public override void OnInteract(Transform btn = null)
    {
        if (btn.parent.GetSiblingIndex() == 0)
        {
            base.OnInteract(btn);
            // Applying the buff ends the interaction at once.
            EndInteract();
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            // On upgrade, add and pctgAdd values grow by bfValOffset (0.1 with an offset of 0.05
            // becomes 0.15). pctgMultiply values are scaled by bfValScale (0.9 with a scale of 0.9
            // becomes 0.81).
            if (BuffManager.GetBuffByInfo(ovrdInfo).modifyType == FBuff.ModifyType.add || BuffManager.GetBuffByInfo(ovrdInfo).modifyType == FBuff.ModifyType.pctgAdd)
            {
                ovrdInfo.ovrdVal += bfValOffset;
            }
            else if (BuffManager.GetBuffByInfo(ovrdInfo).modifyType == FBuff.ModifyType.pctgMultiply)
            {
                ovrdInfo.ovrdVal *= bfValScale;
            }
            // The new value is reapplied to current targets, then ugPrice is charged through
            // GetPrice.
            ReaddBuff();
            PlayerController.Instance.CostCoin(GetPrice(btn));
        }
    }
    #endregion
}
