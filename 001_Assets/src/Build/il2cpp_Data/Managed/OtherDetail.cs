/*
 * Fills the same detail panel for a prop, skill, buff or team, choosing the branch from the
 * runtime type of obj. Each branch writes the name, info and "btnImg" image. It then shows or
 * hides the "propertyPanel", "skillUpgradePart" and "set" sections so that only the one that fits
 * that kind can stay visible. Props reuse SetupProperty and show "?" and a black image until they
 * are unlocked. Skills list one row per upgrade step, and buffs show the treasure set they belong
 * to. The base setup is never called and the stored prop is never set, so the inherited OnEnable
 * refresh does nothing here, and an object of any other type leaves the panel unchanged.
 */
using Extensions;
using UnityEngine;
using UnityEngine.UI;

public class OtherDetail : CardDetail
{
    public override void SetupCardDetail(object obj)
    {
        if (obj is EPropId propId)
        {
            var prop = PropManager.GetProp(propId);
            // NPCs are unlocked only if they are in UnlockedNPC; other props are unlocked if they
            // are in the craft list or in UnlockedEnemyList.
            var unlocked = CraftManager.Instance.UnlockedBtSvList.Contains(prop.id);
            if (PropManager.IsNpc(prop.id))
            {
                unlocked = NpcManager.Instance.UnlockedNPC.Contains(prop.id);
            }
            else
            {
                unlocked = unlocked || MissionManager.Instance.UnlockedEnemyList.Contains(prop.id);
            }
            
            transform.FindDeepChild("name").GetComponent<Text>().text = unlocked ? prop.GetTranslatedName() : "?";
            transform.FindDeepChild("info").GetComponent<Text>().text = unlocked ? prop.GetTranslatedInfo() : "?";
            transform.FindDeepChild("btnImg").GetComponent<Image>().sprite = prop.Image;
            transform.FindDeepChild("btnImg").GetComponent<Image>().color = unlocked ? Color.white : Color.black;
            // Stats are filled in even for locked props, but the next line hides their panel.
            SetupProperty(prop);
            transform.FindDeepChild("propertyPanel").gameObject.SetActive(unlocked);
            transform.FindDeepChild("skillUpgradePart").gameObject.SetActive(false);
            transform.FindDeepChild("set").gameObject.SetActive(false);
        }
        else if (obj is ESkillId skillId)
        {
            var skill = SkillManager.Instance.GetSkillById(skillId);
            transform.FindDeepChild("name").GetComponent<Text>().text = skill.GetTranslatedName();
            transform.FindDeepChild("info").GetComponent<Text>().text = skill.GetTranslatedInfo();
            transform.FindDeepChild("btnImg").GetComponent<Image>().sprite = skill.img;
            transform.FindDeepChild("btnImg").GetComponent<Image>().color = Color.white;
            transform.FindDeepChild("propertyPanel").gameObject.SetActive(false);
            transform.FindDeepChild("set").gameObject.SetActive(false);

            var skillUpgradePart = transform.FindDeepChild("skillUpgradePart");
            var upgradeContainer = skillUpgradePart.GetChild(0);
            upgradeContainer.DeactivateAllChild();
            var n = 0;
            // The dictionary gives one count per upgrade index, and each count adds that many rows
            // with the same name; e.g. {2,0,1} gives two rows for upgrade 0 and one for upgrade 2,
            // so n ends at 3.
            if (SkillManager.Instance.SkillIdWithUpgradeNumDict.TryGetValue(skill.id, out var num))
            {
                for (var i = 0; i < num.Length; i++)
                {
                    var upgradeNum = SkillManager.Instance.SkillIdWithUpgradeNumDict[skill.id][i];
                    for (var j = 0; j < upgradeNum; j++)
                    {
                        // Grows the container by spawning a copy of row 0, as CardDetail does for
                        // enchants.
                        if (upgradeContainer.childCount <= n)
                        {
                            GameManager.Instance.Spawn(upgradeContainer.GetChild(0).gameObject, upgradeContainer);
                        }

                        upgradeContainer.GetChild(n).GetComponent<Text>().text = skill.GetTranslatedUpgradeName(i);
                        upgradeContainer.GetChild(n).gameObject.SetActive(true);
                        n++;
                    }
                }
            }

            // Hidden when there are no rows, which includes skills missing from the dictionary.
            skillUpgradePart.gameObject.SetActive(n > 0);
        }
        else if (obj is EBuffId buffId || obj is FBuff)
        {
            // An FBuff carries its own id, while a bare EBuffId is looked up in BuffManager.
            var buff_id = EBuffId.none;
            FBuff buff = null;
            if (obj is FBuff fBuff)
            {
                buff = fBuff;
                buff_id = buff.id;
            }
            else
            {
                buff_id = (EBuffId)obj;
                buff = BuffManager.Instance.GetBuffById(buff_id);
            }

            transform.FindDeepChild("name").GetComponent<Text>().text = buff.GetTranslatedName();
            transform.FindDeepChild("info").GetComponent<Text>().text = buff.GetTranslatedInfo();
            transform.FindDeepChild("btnImg").GetComponent<Image>().sprite = buff.icon;
            transform.FindDeepChild("btnImg").GetComponent<Image>().color = Color.white;
            transform.FindDeepChild("propertyPanel").gameObject.SetActive(false);
            transform.FindDeepChild("skillUpgradePart").gameObject.SetActive(false);

            var set = transform.FindDeepChild("set");
            set.gameObject.SetActive(false);
            // Each treasure set that contains the buff overwrites the same two children, so if
            // several sets match, the last one wins; e.g. the third member of a five-buff set
            // reads as the effect name followed by "3/5".
            foreach (var treasureSet in BuffManager.Instance.TreasureSets)
            {
                if (treasureSet.contains.Contains(buff_id))
                {
                    set.GetChild(0).GetComponent<Text>().text = BuffManager.Instance.GetBuffById(treasureSet.effect).GetTranslatedName() + " " +
                                                                (treasureSet.contains.IndexOf(buff_id) + 1) + "/" + treasureSet.contains.Count;
                    set.GetChild(1).GetComponent<SetInfoBtn>().SetupBtn(buff_id);
                    set.GetChild(1).gameObject.SetActive(true);
                    set.gameObject.SetActive(true);
                }
            }
        }
        else if (obj is ETeamId teamId)
        {
            // The team image comes from indexing TeamPresetDict directly, so the id must be a key
            // there.
            var id = (ETeamId)obj;
            var teamPreset = TeamManager.Instance.GetPresetTeamByTeamId(id);
            transform.FindDeepChild("name").GetComponent<Text>().text = teamPreset.GetTranslatedName();
            transform.FindDeepChild("info").GetComponent<Text>().text = teamPreset.GetTranslatedInfo();
            transform.FindDeepChild("btnImg").GetComponent<Image>().sprite = TeamManager.Instance.TeamPresetDict[id].img;
            transform.FindDeepChild("btnImg").GetComponent<Image>().color = Color.white;
            transform.FindDeepChild("propertyPanel").gameObject.SetActive(false);
            transform.FindDeepChild("skillUpgradePart").gameObject.SetActive(false);
            transform.FindDeepChild("set").gameObject.SetActive(false);
        }
    }
}
