/*
 * A debug-style spawn browser that opens when Backslash is pressed and shows a pick screen with
 * four category buttons: cards, enemies, installations and NPCs. Each category method fills a
 * bookmark strip of tabs from manager data, keyed by team preset or stage, and then calls
 * ChangePage. ChangePage fills a grid of up to 16 entries and the page buttons. Clicking an entry
 * calls ShowDetail, which fills the panel's detail area with name, image or Spine skeleton, stats
 * and enchant buffs. Child slots are reused and grown by cloning child 0 through
 * GameManager.Spawn, so every list container needs at least one template child.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using MEC;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class SpawnObjectPanel : UIInteractivePanel
    {
        public Transform pickPanel;
        public Transform cardPanel, enemyPanel, installationPanel, npcPanel;
        /// <summary>
        /// Found once in Start; nothing else in this class reads it.
        /// </summary>
        private EnemySpawner spawner;

        protected override void Start()
        {
            base.Start();
            spawner = FindObjectOfType<EnemySpawner>();
            // Runs as a MEC coroutine rather than in Update, so it keeps polling every frame for
            // as long as the coroutine is alive.
            Timing.RunCoroutine(InputDetector());
        }

        private IEnumerator<float> InputDetector()
        {
            while (true)
            {
                if (Input.GetKeyDown(KeyCode.Backslash))
                {
                    SetActive(true);
                }
                // Yielding default(float), which is 0, makes MEC resume the loop on the next
                // frame.
                yield return default(float);
            }
        }

        public override void OnActivate(params object[] objs)
        {
            base.OnActivate(objs);
            // pickPanel children 1 to 4 are the category buttons, and child 0 is not wired. Old
            // listeners are removed first so that repeated activations do not stack duplicate
            // handlers on each button.
            pickPanel.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
            pickPanel.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
            pickPanel.GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
            pickPanel.GetChild(4).GetComponent<Button>().onClick.RemoveAllListeners();
            pickPanel.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { OpenCards(); });
            pickPanel.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OpenEnemies(); });
            pickPanel.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { OpenInstallations(); });
            pickPanel.GetChild(4).GetComponent<Button>().onClick.AddListener(delegate { OpenNpcs(); });

            OpenPickPanel();
        }

        #region Common

        public void OpenPickPanel()
        {
            CloseAll();
            pickPanel.gameObject.SetActive(true);
        }

        public void ClosePanel()
        {
            // Clears the player's current interaction before hiding, so the player is not left
            // pointing at this panel.
            PlayerController.Instance.Interact(null);
            SetActive(false);
        }

        #region Cards

        public void OpenCards()
        {
            CloseAll();
            cardPanel.gameObject.SetActive(true);
            Transform list = cardPanel.FindDeepChild("bookmarks");
            int num = 0;
            // Each team preset gets one bookmark tab, reusing existing children by index and
            // cloning child 0 when the strip runs short. Tabs beyond the preset count are left as
            // they are. foreach gives each iteration its own kv, so each tab's delegate keeps its
            // own preset.
            foreach (var kv in TeamManager.Instance.TeamPresetDict)
            {
                if (list.childCount <= num)
                {
                    GameManager.Instance.Spawn(list.GetChild(0).gameObject, list);
                }
                list.GetChild(num).GetChild(0).GetComponent<Image>().sprite = kv.Value.img;
                list.GetChild(num).GetComponent<Button>().onClick.RemoveAllListeners();
                // Clicking a tab both grants the preset's skill, with its upgrades initialised,
                // and shows that preset's cards.
                list.GetChild(num).GetComponent<Button>().onClick.AddListener(delegate { AddSkill(kv.Value.skill); ChangePage(cardPanel, kv.Value.cards, 0); });
                num++;
            }

            // Opens on the first preset's cards. First() throws if TeamPresetDict is empty, so at
            // least one preset is required.
            ChangePage(cardPanel, TeamManager.Instance.TeamPresetDict.First().Value.cards, 0);
        }

        private void AddSkill(ESkillId skillId)
        {
            SkillManager.Instance.AddSkill(skillId);
            // Only skills listed in SkillIdWithUpgradeNumDict get upgrade setup. The array length
            // there sets how many pssblUpgrades entries are bound, so the skill's pssblUpgrades
            // must have at least that many.
            if (SkillManager.Instance.SkillIdWithUpgradeNumDict.ContainsKey(skillId))
            {
                int upgradeNum = SkillManager.Instance.SkillIdWithUpgradeNumDict[skillId].Length;
                for (int i = 0; i < upgradeNum; i++)
                {
                    // The skill is looked up again after AddSkill so the upgrades bind to the
                    // instance the manager now holds, not to any earlier one.
                    PlayerSkill ps = SkillManager.Instance.GetSkillById(skillId);
                    ps.pssblUpgrades[i].targetSkill = ps;
                    ps.pssblUpgrades[i].InitUpgrade(ps);
                }
            }
        }

        #endregion

        #region Enemies

        public void OpenEnemies()
        {
            CloseAll();
            enemyPanel.gameObject.SetActive(true);
            Transform list = enemyPanel.FindDeepChild("bookmarks");
            int num = 0;
            Dictionary<EStage, List<EPropId>> enemyWithStageDict = new Dictionary<EStage, List<EPropId>>();
            // Scans the fixed id range from 50000 through 50183. An id is kept only if it maps to
            // a stage, has a prop and is an ordinary enemy or boss.
            for (int i = 50000; i < 50000 + 184; i++)
            {
                EStage stage = PropManager.GetEnemyInStage((EPropId)i);
                if (stage != EStage.none && PropManager.GetProp((EPropId)i))
                {
                    if (PropManager.IsOrdinaryEnemy((EPropId)i) || PropManager.IsBoss((EPropId)i))
                    {
                        // AddOrDiscard creates the stage's list only the first time that stage
                        // appears. AddNew is used for the ids here and below.
                        enemyWithStageDict.AddOrDiscard(stage, new List<EPropId>());
                        enemyWithStageDict[stage].AddNew((EPropId)i);
                    }

                }
            }
            // These two ids are added outside the scanned range. The indexer needs the sea and
            // desert keys to already exist from the scan.
            enemyWithStageDict[EStage.sea].AddNew(EPropId.mt_pirateBoat);
            enemyWithStageDict[EStage.desert].AddNew(EPropId.mt_set);
            foreach (var kv in enemyWithStageDict)
            {
                if (list.childCount <= num)
                {
                    GameManager.Instance.Spawn(list.GetChild(0).gameObject, list);
                }
                list.GetChild(num).GetChild(0).GetComponent<Text>().text = LocalizationManager.GetTranslation(ETranslateType.EStage.ToString() + "/" + kv.Key.ToString(), true, 0, true);
                list.GetChild(num).GetComponent<Button>().onClick.RemoveAllListeners();
                // The first OrderBy sorts by id name. The second is a stable sort on IsBoss, so
                // non-bosses (false) come before bosses (true) while each group keeps its name
                // order. For example, ids b, a and boss c come out as a, b, c.
                list.GetChild(num).GetComponent<Button>().onClick.AddListener(delegate { ChangePage(enemyPanel, kv.Value.OrderBy(id => id.ToString()).OrderBy(id => PropManager.IsBoss(id)).ToList(), 0); });
                num++;
            }

            // Shows the first stage in the dictionary's enumeration order, with the same sort as
            // the tabs. Like the card view, this needs at least one stage.
            ChangePage(enemyPanel, enemyWithStageDict.First().Value.OrderBy(id => id.ToString()).OrderBy(id => PropManager.IsBoss(id)).ToList(), 0);
        }

        #endregion

        #region Installations

        public void OpenInstallations()
        {
            CloseAll();
            installationPanel.gameObject.SetActive(true);
            Transform list = installationPanel.FindDeepChild("bookmarks");
            int num = 0;
            Dictionary<EStage, List<EPropId>> prepInWithStageDict = new Dictionary<EStage, List<EPropId>>();
            // Groups every installation id by the stage stored in its InstallationData, using the
            // same first-seen list creation as the enemy view.
            var enumerators = CraftManager.Instance.InstallationDatasDict.GetEnumerator();
            while (enumerators.MoveNext())
            {
                KeyValuePair<EPropId, InstallationData> kv = enumerators.Current;
                prepInWithStageDict.AddOrDiscard(kv.Value.stage, new List<EPropId>());
                prepInWithStageDict[kv.Value.stage].AddNew(kv.Key);
            }

            foreach (var kv in prepInWithStageDict)
            {
                if (list.childCount <= num)
                {
                    GameManager.Instance.Spawn(list.GetChild(0).gameObject, list);
                }
                list.GetChild(num).GetChild(0).GetComponent<Text>().text = LocalizationManager.GetTranslation(ETranslateType.EStage.ToString() + "/" + kv.Key.ToString(), true, 0, true);
                list.GetChild(num).GetComponent<Button>().onClick.RemoveAllListeners();
                // Installation lists are passed in dictionary insertion order, without the sort
                // the enemy tabs apply.
                list.GetChild(num).GetComponent<Button>().onClick.AddListener(delegate { ChangePage(installationPanel, kv.Value, 0); });
                num++;
            }

            ChangePage(installationPanel, prepInWithStageDict.First().Value, 0);
        }

        #endregion

        #region Npcs

        public void OpenNpcs()
        {
            CloseAll();
            npcPanel.gameObject.SetActive(true);
            Transform list = npcPanel.FindDeepChild("bookmarks");
            // NPCs have no tabs, so every bookmark child is hidden and only the grid is used.
            list.DeactivateAllChild();
            List<EPropId> npcList = new List<EPropId>();
            for (int i = 70000; i < 70000 + 21; i++)
            {
                // Keeps ids from 70000 through 70020 that have a prop and for which IsNpcSv is
                // false.
                if (PropManager.GetProp((EPropId)i) && !PropManager.IsNpcSv((EPropId)i))
                {
                    npcList.AddNew((EPropId)i);
                }
            }
            ChangePage(npcPanel, npcList, 0);
        }

        #endregion

        #endregion

        #region Pages

        /// <summary>
        /// Hides all five sub-panels. Each Open method calls this first, so exactly one sub-panel
        /// ends up visible.
        /// </summary>
        public void CloseAll()
        {
            pickPanel.gameObject.SetActive(false);
            cardPanel.gameObject.SetActive(false);
            enemyPanel.gameObject.SetActive(false);
            installationPanel.gameObject.SetActive(false);
            npcPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// page is zero-based. With 16 per page, page 1 covers indices 16 to 31, and the loop stops
        /// early at the end of itemList. All grid slots are hidden first, and only the used ones
        /// are re-enabled.
        /// </summary>
        public void ChangePage(Transform panel, List<EPropId> itemList, int page)
        {
            Transform list = panel.FindDeepChild("list");
            int numPerPage = 16;
            list.DeactivateAllChild();
            int num = 0;
            for (int i = page * numPerPage; i < (1 + page) * numPerPage; i++)
            {
                if (i >= itemList.Count)
                {
                    break;
                }
                var id = itemList[i];
                if (list.childCount <= num)
                {
                    GameManager.Instance.Spawn(list.GetChild(0).gameObject, list);
                }
                // Each grid child must carry a BuildPrepBtn, which shows the item, and a Button,
                // whose click opens the detail view for that id.
                list.GetChild(num).GetComponent<BuildPrepBtn>().SetupBtnUnlock(id);
                list.GetChild(num).GetComponent<Button>().onClick.RemoveAllListeners();
                list.GetChild(num).GetComponent<Button>().onClick.AddListener(delegate { ShowDetail(panel, id); });
                list.GetChild(num).gameObject.SetActive(true);
                num++;
            }

            Transform pagination = panel.FindDeepChild("pagination");
            // For example, 40 items gives ceil(2.5) = 3 pages, and page 2 shows indices 32 to 39.
            // With 16 items or fewer, pageNum is at most 1, so the pagination bar is hidden.
            int pageNum = Mathf.CeilToInt((float)itemList.Count / numPerPage);
            pagination.DeactivateAllChild();
            if (pageNum > 1)
            {
                for (int i = 0; i < pageNum; i++)
                {
                    // Copies the loop counter so each button's delegate keeps its own page index.
                    // A for-loop variable is shared across iterations, so capturing i directly
                    // would give every button the final value.
                    int _i = i;
                    if (pagination.childCount <= i)
                    {
                        GameManager.Instance.Spawn(pagination.GetChild(0).gameObject, pagination);
                    }
                    pagination.GetChild(i).GetComponentInChildren<Text>(true).text = (i + 1).ToString();
                    pagination.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
                    pagination.GetChild(i).GetComponent<Button>().onClick.AddListener(delegate { ChangePage(panel, itemList, _i); });
                    // The current page's button is disabled so it reads as selected and cannot
                    // reload the same page.
                    pagination.GetChild(i).GetComponent<Button>().interactable = !(i == page);
                    pagination.GetChild(i).gameObject.SetActive(true);
                }
                pagination.gameObject.SetActive(true);
            }
            else
            {
                pagination.gameObject.SetActive(false);
            }
        }

        public void ShowDetail(Transform panel, EPropId id)
        {
            Transform detail = panel.FindDeepChild("detail");
            Prop prop = PropManager.GetProp(id);

            // Always true here, so the locked branches (dashes, dark tint, hidden properties) are
            // never taken.
            var unlock = true;
            detail.FindDeepChild("name").GetComponent<Text>().text = unlock ? prop.GetTranslatedName() : "---";
            detail.FindDeepChild("info").GetComponent<Text>().text = unlock ? prop.GetTranslatedInfo() : "-----";
            var teamId = TeamManager.Instance.GetTeamByCard(id);
            var img = detail.FindDeepChild("img").GetComponent<Image>();
            var skeleImg = detail.FindDeepChild("skeleImg").GetComponent<SkeletonGraphic>();
            // Non-card props show a static sprite. Cards that belong to a team show a Spine
            // skeleton instead, in the team's current skin, falling back to the skin name "i" when
            // the team has no info entry.
            if (teamId == ETeamId.none)
            {
                skeleImg.gameObject.SetActive(false);
                img.gameObject.SetActive(true);
                img.sprite = prop.Image;
                img.color = unlock ? Color.white : new Color(0.1f, 0.1f, 0.1f);
            }
            else
            {
                string skinName = "i";
                if (TeamManager.Instance.TeamInfoDict.ContainsKey(teamId))
                {
                    skinName = TeamManager.Instance.TeamInfoDict[teamId].currentSkin;
                }
                img.gameObject.SetActive(false);
                skeleImg.gameObject.SetActive(true);
                skeleImg.gameObject.SetActive(true);
                if (prop.skeleAnim)
                {
                    skeleImg.skeletonDataAsset = prop.skeleAnim.skeletonDataAsset;
                }
                else if (prop.GetComponent<CraftBarrack>())
                {
                    var p = PropManager.GetProp(prop.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key);
                    skeleImg.skeletonDataAsset = p.skeleAnim.skeletonDataAsset;
                }
                skeleImg.initialSkinName = skinName;
                skeleImg.Clear();
                skeleImg.Initialize(true);
                // The graphic stays disabled while it is measured and rescaled, and is turned back
                // on next frame through UpdateEx with its unscaled time type.
                skeleImg.enabled = false;
                skeleImg.MatchRectTransformWithBounds();
                // Scales the longer side of the skeleton's bounds to 80 units. For example, a 200
                // by 100 rect gets scale 0.4, so it shows as 80 by 40.
                float scale = (skeleImg.rectTransform.sizeDelta.x > skeleImg.rectTransform.sizeDelta.y) ? (80 / skeleImg.rectTransform.sizeDelta.x) : (80 / skeleImg.rectTransform.sizeDelta.y);
                skeleImg.rectTransform.localScale = Vector3.one * scale;
                // Offsets by the scaled size times (pivot - 0.5) so the bounds' centre sits on the
                // anchor. With pivot x at 0 and a scaled width of 80, the position is -40, which
                // moves the centre onto the anchor.
                skeleImg.rectTransform.anchoredPosition = new Vector2(skeleImg.rectTransform.sizeDelta.x * scale * (skeleImg.rectTransform.pivot.x - 0.5f), skeleImg.rectTransform.sizeDelta.y * scale * (skeleImg.rectTransform.pivot.y - 0.5f));
                UpdateEx.NextFrameRun(() => skeleImg.enabled = true, UpdateEx.UpdateType.Default, UpdateEx.TimeType.Unscaled);
            }

            // tag, cost and space are optional parts of the detail layout. Each is filled only if
            // that panel's layout has it. space also requires the prop to have a Building
            // component.
            var tag = detail.FindDeepChild("tag");
            if (tag)
            {
                tag.GetComponent<Text>().text = prop.GetTranslatedTag();
            }
            var cost = detail.FindDeepChild("cost");
            if (cost)
            {
                cost.GetChild(0).GetComponent<Text>().text = prop.GetPrice().ToString();
            }
            var space = detail.FindDeepChild("space");
            if (space)
            {
                space.GetChild(0).GetComponent<Image>().sprite = BuildManager.Instance.SpaceSpriteDict[prop.GetComponent<Building>().space];
            }


            // If the prop has no level data, the first related prop that has level data is used
            // for stats and enchant levels. The name, info and image above still come from the
            // original prop.
            if (!prop.GetComponent<LevelComponent>() || prop.GetComponent<LevelComponent>().levelInfos.Count <= 0)
            {
                //find a higher lvl prop
                foreach (var propId in prop.relatedProp)
                {
                    var p = PropManager.GetProp(propId);
                    if (p.GetComponent<LevelComponent>() && p.GetComponent<LevelComponent>().levelInfos.Count > 0)
                    {
                        prop = p;
                        break;
                    }
                }
            }

            var hp = prop.GetComponent<HPComponent>();
            var atk = prop.GetComponent<AIController>();
            Transform properties = detail.FindDeepChild("properties");
            if (properties)
            {
                // Each property row is shown only if its name is hp, atkSpd, dmg, def or range and
                // its value passes a threshold. Any other row is hidden, so, for example, a max HP
                // of 1 or a range under 1 hides that row.
                for (int i = 0; i < properties.childCount; i++)
                {
                    Transform prop_ = properties.GetChild(i);
                    prop_.gameObject.SetActive(true);
                    Text val = prop_.Find("val").GetComponent<Text>();
                    if (prop_.name == "hp" && hp && hp.ModedMaxHP > 1)
                    {
                        val.color = Color.white;
                        val.text = hp.ModedMaxHP.ToString();
                    }
                    else if (prop_.name == "atkSpd" && atk && atk.ModedAtkSpd > 0)
                    {
                        // Rounds to one decimal. For example, an attack speed of 1.37 with an
                        // interval of 0.73 shows as "1.4(0.7s)".
                        float atkSpd = Mathf.Round(atk.ModedAtkSpd * 10) / 10f;
                        val.color = Color.white;
                        val.text = string.Format("{0}({1:0.#}s)", atkSpd, Mathf.Round(atk.Interval * 10f) / 10f);
                    }
                    else if (prop_.name == "dmg" && atk && atk.ModedBaseAtk > 0.5f)
                    {
                        val.color = Color.white;
                        val.text = atk.ModedBaseAtk.ToString();
                    }
                    else if (prop_.name == "def" && hp && hp.Armor + hp.armorOffset != 0)
                    {
                        val.color = Color.white;
                        // The row is shown when Armor plus armorOffset is not zero, but the
                        // displayed value is Armor alone, to one decimal, followed by DmgResist as
                        // a percentage. For example, 0.12 shows as 12%.
                        val.text = string.Format("{0}({1:0.#}%)", Mathf.Round(hp.Armor * 10) / 10f, hp.DmgResist * 100);
                    }
                    else if (prop_.name == "range" && atk && atk.GetRange() >= 1)
                    {
                        val.color = Color.white;
                        val.text = atk.GetRange().ToString();
                    }
                    else
                    {
                        prop_.gameObject.SetActive(false);
                    }
                }
                if (!unlock)
                {
                    properties.DeactivateAllChild();
                }
            }


            var enchants = detail.FindDeepChild("enchants");
            if (enchants)
            {
                enchants.DeactivateAllChild();
                // Enchants are looked up by the original card id, not by the related prop that may
                // have replaced it above.
                if (BuffManager.Instance.CardBuffsDict.TryGetValue(id, out var bs))
                {
                    // With no LevelComponent, the level defaults to 999, so every buff compares as
                    // unlocked and is drawn white. Otherwise, buffs whose unlockLv is above
                    // currentLv are drawn grey.
                    float lv = 999;
                    if (prop.GetComponent<LevelComponent>())
                    {
                        lv = prop.GetComponent<LevelComponent>().currentLv;
                    }
                    for (int i = 0; i < bs.Count; i++)
                    {
                        if (enchants.childCount <= i)
                        {
                            GameManager.Instance.Spawn(enchants.GetChild(0).gameObject, enchants);
                        }
                        enchants.GetChild(i).GetChild(0).GetComponent<Image>().sprite = BuffManager.Instance.GetBuffById(bs[i].buffOvrdInfo.id).icon;
                        enchants.GetChild(i).GetComponent<Text>().text = BuffManager.GetBuffByInfo(bs[i].buffOvrdInfo).GetTranslatedInfo();
                        enchants.GetChild(i).GetChild(0).GetComponent<Image>().color = (lv < bs[i].unlockLv) ? Color.grey : Color.white;
                        enchants.GetChild(i).GetComponent<Text>().color = (lv < bs[i].unlockLv) ? Color.grey : Color.white;
                        enchants.GetChild(i).gameObject.SetActive(true);
                    }
                }

                // Forces an immediate layout pass so the newly activated enchant rows are sized
                // within this frame.
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(enchants.GetComponent<RectTransform>());
            }
        }
        #endregion
    }
