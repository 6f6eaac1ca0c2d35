/*
 * Offers the player card enchant choices as a reward shop and applies the one picked. Random draws
 * share one static Random.State across all shops. It is seeded from the mission seed when that
 * seed changes, restored before each draw and saved after it, so draws continue one repeatable
 * sequence. BeginInteract builds pickList when needed. InitPickList splits the slots into normal
 * and upgrade choices, draws them through GetEnchant, then may replace them with the wave's
 * override pool. OnInteract records selection stats, applies the chosen buff, drops it from the
 * list and removes the shop once no interactions remain.
 */
using System.Collections.Generic;
using System.Linq;
using MonsterLove.StateMachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class EnchantShop : RewardShop
{
    [Tooltip("normal choice has possbility change to ug choice")]
    public float ugChoicePsblt;
    public bool bPermanent = true;

    [Tooltip("Determain if enchant option rendom by weight in data")]
    public bool useWeight;
    [Tooltip("represent upgrade enchant count in choice num, should less than choice num and ignore ug psblt")]
    public int ugChoiceNum;
    
    public List<PickedBuffInfo> pickList = new List<PickedBuffInfo>();

    /// <summary>
    /// The mission seed last used to initialise the random state. ResetSeed sets it to 0, which
    /// forces a reseed on the next OnEnable unless the mission seed is itself 0.
    /// </summary>
    protected static int seed = -1;
    protected static Random.State enchantShopRandomState;
    
    private List<PickedBuffInfo> _ovrdPool;

    public bool test = false;

    public static UnityAction OnEnchantCard;

    public static UnityAction OnBeginInteract;
    /// <summary>
    /// Falls back to UIManager's enchant panel. If that panel is not in a loaded scene, an instance
    /// is spawned under WindowUICanvas and cached for later calls.
    /// </summary>
    public override UIPanel InteractUIPanel
    {
        get
        {
            if (InteractPanel == null && UIManager.Instance)
                InteractPanel = UIManager.Instance.UIEnchantPanel;
            if (InteractPanel.gameObject.scene.IsValid())
                return InteractPanel;
            else
            {
                InteractPanel = Framework.Factory.SpawnFactory.Spawn(InteractPanel, UIManager.Instance.WindowUICanvas);
                return InteractPanel;
            }
        }
        set => InteractPanel = value;
    }
    

    public override void OnEnable()
    {
        base.OnEnable();
        if (seed != GameManager.Instance.SceneManager_TD.currentMission.Seed)
        {
            Random.InitState(GameManager.Instance.SceneManager_TD.currentMission.Seed);
            enchantShopRandomState = Random.state;
            seed = GameManager.Instance.SceneManager_TD.currentMission.Seed;
        }

        // Clearing the list makes the next BeginInteract draw fresh choices.
        pickList = null;
    }

    protected override void Start()
    {
        if (!InteractUIPanel)
        {
            InteractUIPanel = UIManager.Instance.UIEnchantPanel;
        }
        base.Start();
    }

    public override int GetBtnNum()
    {
        return pickList?.Count ?? 0;
    }

    public override Sprite GetImg(Transform btn = null)
    {
        // The button's sibling index selects the pick, so button order must match pickList order.
        if(pickList.Count > 0)
            return PropManager.GetProp(pickList[btn.GetSiblingIndex()].cardInfo.id).Image;
        else return null;
    }

    public override string GetName(Transform btn = null)
    {
        if (btn && pickList.Count > 0)
            return BuffManager.Instance.GetBuffById(pickList[btn.GetSiblingIndex()].buffInfo.id).GetTranslatedName();
        return base.GetName(btn);
    }

    public override string GetInfo(Transform btn = null)
    {
        if (btn && pickList.Count > 0)
            return BuffManager.GetBuffByInfo(pickList[btn.GetSiblingIndex()].buffInfo).GetTranslatedInfo();
        return base.GetInfo(btn);
    }

    public override void BeginInteract()
    {
       // Redraws when the list is missing or holds fewer picks than choices left. With 3 choices
       // and 1 interaction done, a list of 2 is kept, because each pick taken is removed from the
       // list.
       if (pickList == null || pickList.Count < ModedChoiceNum - interactCount)
        {
            InitPickList();
        }

       // A pick whose card no longer has type info forces a full redraw.
       foreach (var pickInfo in pickList)
       {
           if (BuildManager.Instance.GetCardTypeInfo(pickInfo.cardInfo.id) == null)
           {
               InitPickList();
               break;
           }
       }
       
       base.BeginInteract();
       if (OnBeginInteract != null) OnBeginInteract();
    }

    public void InitPickList()
    {
        pickList = new List<PickedBuffInfo>();
        Random.state = enchantShopRandomState;
        var choiceNum = ModedChoiceNum - ugChoiceNum;
        var ugNum = ugChoiceNum;
        // Each normal slot has an ugChoicePsblt chance to become an upgrade slot. Because
        // choiceNum shrinks on each change, the loop can run fewer times than the starting count.
        for (int i = 0; i < choiceNum; i++)
        {
            if (Random.value < ugChoicePsblt)
            {
                choiceNum--;
                ugNum++;
            }
        }
        pickList = GetEnchant(choiceNum, ugNum);
        
        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        var preset = mission.selectedLevelPreset;
        // The override applies only with a preset whose wave list reaches waveIndex (counted from
        // 1) and has an override pool for that wave.
        var option = preset != null &&
                     preset.waveEnemyInfoList != null && preset.waveEnemyInfoList.Count >= waveIndex
                     && waveIndex > 0 && preset.waveEnemyInfoList[waveIndex - 1].ovrdEnchantRwdPool != null;
        
        _ovrdPool ??= new List<PickedBuffInfo>();
        //replace rwd from ovrdenchantrwdpool in waveEnemyData
        if (option && preset.waveEnemyInfoList[waveIndex - 1].ovrdEnchantRwdPool.Count > 0)
        {
            // Boss waves offer the upgrade variant of every override entry.
            var bIsRareWave = preset.GetBossWave(waveIndex);
            _ovrdPool.Clear();
            var buffsDict = BuffManager.Instance.CardBuffsDict;
            foreach (var enchantData in preset.waveEnemyInfoList[waveIndex - 1].ovrdEnchantRwdPool)
            {
                // An entry is skipped with an error if its card is unknown, has no buff list, or
                // lacks the buff id.
                if (!BuildManager.Instance.AllCardTypeInfo.ContainsKey(enchantData.cardId)
                    || !buffsDict.ContainsKey(enchantData.cardId)
                    || !buffsDict[enchantData.cardId].Any(d => d.buffOvrdInfo.id == enchantData.buffId) ) 
                {
                    Debug.LogError("Invalid enchant ovrd data" + enchantData.cardId + ":" + enchantData.buffId);
                    continue;
                }
                var temp = buffsDict[enchantData.cardId].First(d => d.buffOvrdInfo.id == enchantData.buffId);
                
                // A positive ovrdVal is written to both the normal and the upgrade buff info.
                if(enchantData.ovrdVal > 0f)
                {
                    temp.ugBuffOvrdInfo.ovrdVal = enchantData.ovrdVal;
                    temp.buffOvrdInfo.ovrdVal = enchantData.ovrdVal;
                }
                
                _ovrdPool.Add(new PickedBuffInfo
                {
                    buffInfo = bIsRareWave ? temp.ugBuffOvrdInfo : temp.buffOvrdInfo,
                    cardInfo = BuildManager.Instance.AllCardTypeInfo[enchantData.cardId],
                    ugBuff = bIsRareWave
                });
            }

            // A pool bigger than pickList gives a random subset of pickList's size, and an equal
            // pool replaces the list outright. A smaller pool first removes drawn duplicates, is
            // inserted at the front, then the list is trimmed back to its size. For example, 4
            // picks and a pool of 2 with 1 duplicate leave 3, grow to 5, then shrink to 4.
            if (_ovrdPool.Count > pickList.Count)
                pickList = _ovrdPool.RandomItems(pickList.Count, false);
            else if (_ovrdPool.Count == pickList.Count)
            {
                pickList.Clear();
                pickList.AddRange(_ovrdPool);
            }
            else
            {
                var cnt = pickList.Count;
                pickList.RemoveAll(p => _ovrdPool.Any(o => o.cardInfo.id == p.cardInfo.id && o.buffInfo.id == p.buffInfo.id && o.ugBuff == p.ugBuff));
                pickList.InsertRange(0, _ovrdPool);

                pickList.RemoveRange(cnt, pickList.Count - cnt); //remove dup
            }
        }
        
        // The advanced state is saved so the next draw in any shop continues the sequence.
        enchantShopRandomState = Random.state;
    }

    /// <summary>
    /// Candidates come from every card that has buff entries. A buff is skipped if it is locked by
    /// level (ignored when test is set) or if the card already holds maxStack copies. A level below
    /// 0 only logs a warning and the buff is still offered.
    /// </summary>
    public List<PickedBuffInfo> GetEnchant(int enchantsNum, int ugChoiceNum)
    {
        List<PickedBuffInfo> result = new List<PickedBuffInfo>();
        var availablePick = new List<PickedBuffInfo>();
        var weights = new List<float>();

        var ugAvailablePick = new List<PickedBuffInfo>();
        var ugWeights = new List<float>();

        foreach (var card in BuildManager.Instance.AllCardTypeInfo)
        {
            var typeInfo = card.Value;
            if (BuffManager.Instance.CardBuffsDict.ContainsKey(typeInfo.id))
            {
                var cardHead = PropManager.GetProp(typeInfo.id);
                var level = cardHead.GetComponent<LevelComponent>();
                
                foreach (var buffInfo in BuffManager.Instance.CardBuffsDict[typeInfo.id])
                {
                    bool bReachMax = buffInfo.maxStack > -1 && typeInfo.buffInfos.Count(b => b.id == buffInfo.buffOvrdInfo.id) >= buffInfo.maxStack;
                    if (level.currentLv < 0)
                    {
                        Debug.LogWarning(typeInfo.id + ": level is lower than 0");
                    } else if ((level.currentLv < buffInfo.unlockLv && !test) || bReachMax)
                        continue;
                    
                    // Cards that have been enchanted more are less likely: enchantCount 0 gives
                    // ratio 1, and 2 gives 0.5. The ratio multiplies the data weight, or 1 when
                    // useWeight is off.
                    var weightRatio = 1 / (1 + typeInfo.enchantCount * 0.5f); 
                    
                    availablePick.Add(new PickedBuffInfo{ cardInfo = typeInfo, buffInfo = buffInfo.buffOvrdInfo, ugBuff = false });
                    weights.Add((useWeight ? buffInfo.weight : 1f) * weightRatio );
                    
                    // Upgrade candidates are collected only when upgrade slots were requested.
                    if (ugChoiceNum > 0)
                    {
                        ugAvailablePick.Add(new PickedBuffInfo { cardInfo = typeInfo, buffInfo = buffInfo.ugBuffOvrdInfo, ugBuff = true });
                        ugWeights.Add((useWeight ? buffInfo.ugWeight : 1f) * weightRatio);
                    }
                }
            }
            
        }
        
        if (ugChoiceNum > 0)
        {
            ugAvailablePick = ugAvailablePick.RandomItemsByWeight(ugChoiceNum, ugWeights);
            // Normal slots become ModedChoiceNum minus the upgrades actually drawn, so a short
            // upgrade draw leaves more normal choices.
            enchantsNum = ModedChoiceNum - ugAvailablePick.Count;
        }
        availablePick = availablePick.RandomItemsByWeight(enchantsNum, weights);
        // Normal picks come first and upgrades last, which sets the button order.
        result.AddRange(availablePick);
        result.AddRange(ugAvailablePick);

        return result;
    }

    public override bool CheckInteractable()
    {
        Debug.Log($"EnchantShop CheckInteractable {canInteract} {interactCount} {ModedMaxInteractNum}");
        // Stays interactable until interactCount reaches MaxInteractNum.
        return interactCount < MaxInteractNum;
    }

    public override void OnInteract(Transform btn = null)
    {
        int btnIndex = btn.GetSiblingIndex();
        // An index outside pickList is logged and the click is ignored.
        if (btnIndex < 0 || btnIndex >= pickList.Count)
        {
            Debug.Log(string.Format("EnchantShop OnInteract fail index：{0} pickListCount：{1}", btnIndex, pickList?.Count ?? 0));
            return;
        }
        
        var enchantSelectRate = GameManager.Instance.SceneManager_TD.EnchantSelectRate;
        //计算概率
        for (int i = 0; i < pickList.Count; i++)
        {
            var temp = enchantSelectRate;
            var cardid = pickList[i].cardInfo.id;
            var buffid = pickList[i].buffInfo.id;
            temp.AddOrDiscard(cardid, new Dictionary<EBuffId, Vector2Int>());
            var temp2 = temp[cardid];
            temp2.AddOrDiscard(buffid, default);
            temp[cardid][buffid] = new Vector2Int(temp[cardid][buffid].x + (btnIndex == i ? 1 : 0), temp[cardid][buffid].y + 1);
        }
        var pickInfo = pickList[btnIndex];
        GameManager.Instance.SceneManager_TD.AddBuffToCard(pickInfo.cardInfo.id, pickInfo.buffInfo);
        // Removing the applied pick shifts the later buttons' indices down for the refreshed
        // panel.
        pickList.Remove(pickInfo);
        skeleAnim.AnimationState.SetAnimation(0, "hi", false);
        base.OnInteract(btn);

        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        // When no interactions remain, the shop building is removed; otherwise the panel is
        // refreshed with the remaining picks.
        if(!CheckInteractable())
        {
            //pick over.
            Debug.Log("EnchantShop OnInteract RemoveBuild");
            BuildManager.Instance.RemoveBuild(this.transform, false);
        }
        else
        {
            InteractUIPanel.RefreshPanel(this);
        }

        // Card and type info are saved only when the mission is marked passed.
        if (mission.bPassed)
        {
            GameManager.Instance.SaveCardAndTypeInfo(mission.missionType, mission.advance);
        }

        if(OnEnchantCard != null) OnEnchantCard();
    }

    protected override void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        // After the one-shot "hi" animation, the looping idle animation is set.
        if (trackEntry.Animation.Name == "hi")
        {
            skeleAnim.AnimationState.SetAnimation(0, "idle", true);
        }
        base.AnimationState_Complete(trackEntry);
    }
    
    public static void ResetSeed()
    {
        seed = 0;
    }

    /// <summary>
    /// One offered choice: a card, a buff info, and whether that buff is the upgrade variant.
    /// </summary>
    public class PickedBuffInfo
    {
        public FCardTypeInfo cardInfo;
        public FBuffOvrdInfo buffInfo;
        public bool ugBuff = false;
    }
}
