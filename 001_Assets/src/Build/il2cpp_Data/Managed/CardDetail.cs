/*
 * Fills a card detail panel's text and images from a card's prop data, finding named children
 * anywhere under this transform with FindDeepChild. SetupCardDetail takes an FCardTypeInfo and
 * stores the prop it resolves. It writes the name, info, tag, count, space icon and price, calls
 * SetupProperty for the stat rows, and lists the card's buffs in the "enchants" container.
 * OnEnable reuses the stored prop to rewrite the name and info whenever the panel is shown again.
 * SetEnchants and SetDesc refill the same "enchants" container from other lists. All three grow
 * that container by spawning copies of its first child, so that child must exist.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CardDetail : MonoBehaviour
{
    public float skinSize = 60f;
    public FCardTypeInfo inCardTypeInfo;
    private Prop _prop;
    /// <summary>
    /// Text colour for buffs whose unlock level is above the prop's current level; their icons use
    /// grey instead.
    /// </summary>
    private Color _darkColor = new Color(0.31f, 0.294f, 0.27f);

    private void OnEnable()
    {
        // Stays empty until SetupCardDetail has stored a prop; after that, each enable rewrites
        // the name and info and scrolls the info back to the top.
        if (_prop)
        {
            transform.FindDeepChild("name").GetComponent<Text>().text = _prop.GetTranslatedName();
            var infoTransform = transform.FindDeepChild("info");
            if (infoTransform)
            {
                infoTransform.GetComponent<Text>().text = _prop.GetTranslatedInfo();
                if (infoTransform.TryGetComponent<ScrollableText>(out var scrollableText))
                {
                    scrollableText.ScrollToTop();
                }
            }
        }
    }

    public virtual void SetupCardDetail(object obj)
    {
        // Callers must pass an FCardTypeInfo: any other object makes this null, and the id lookup
        // on the next line then fails.
        inCardTypeInfo = obj as FCardTypeInfo;
        var prop = PropManager.GetProp(inCardTypeInfo.id);
        // Kept so OnEnable can refresh the text later.
        _prop = prop;
        transform.FindDeepChild("name").GetComponent<Text>().text = prop.GetTranslatedName();
        transform.GetComponentInChildren<BuildPrepBtn>(true).SetupBtn(inCardTypeInfo.id);
        transform.GetComponentInChildren<BuildPrepBtn>(true).SetSkinSize(skinSize, 0.6f);
        // The "once" marker is optional in the panel and is always hidden for cards set up here.
        transform.FindDeepChild("once")?.gameObject.SetActive(false);

        transform.FindDeepChild("rotateBtn")?.gameObject.SetActive(PropManager.IsRotatable(inCardTypeInfo.id));

        var infoTransform = transform.FindDeepChild("info");
        if (infoTransform)
        {
            infoTransform.GetComponent<Text>().text = prop.GetTranslatedInfo();
            if (infoTransform.TryGetComponent<ScrollableText>(out var scrollableText))
            {
                scrollableText.ScrollToTop();
            }
        }

        var tagTransform = transform.FindDeepChild("tag");
        if (tagTransform)
        {
            tagTransform.GetComponent<Text>().text = prop.GetTranslatedTag();
        }

        var numTransform = transform.FindDeepChild("numTxt");
        if (numTransform)
        {
            // Shows the count followed by a translated suffix, e.g. getCount 3 gives "3" plus that
            // translation.
            numTransform.GetComponent<Text>().text = inCardTypeInfo.getCount + LocalizationManager.GetTranslation("UI/GamePause/CardNum");
        }

        var spaceTransform = transform.FindDeepChild("space");
        var bdd = prop.GetComponent<Building>();
        // The space icon is set only for props with a Building component; SpaceSpriteDict must
        // hold an entry for that building's space, or the dictionary lookup throws.
        if (spaceTransform && bdd)
        {
            spaceTransform.GetChild(0).GetComponent<Image>().sprite = BuildManager.Instance.SpaceSpriteDict[bdd.space];
        }

        transform.FindDeepChild("cost").GetChild(0).GetComponent<Text>().text = inCardTypeInfo.GetPrice().ToString();

        SetupProperty(prop);

        // buffNum counts only buffs that have an icon, so buffs without one are skipped and leave
        // no empty row between the others.
        var buffNum = 0;
        var enchants = transform.FindDeepChild("enchants");
        enchants.DeactivateAllChild();
        foreach (var buffInfo in inCardTypeInfo.buffInfos)
        {
            if (BuffManager.Instance.GetBuffById(buffInfo.id).icon)
            {
                // When the rows run out, a copy of row 0 is spawned under enchants, and row
                // buffNum is then filled in.
                if (enchants.childCount <= buffNum)
                {
                    GameManager.Instance.Spawn(enchants.GetChild(0).gameObject, enchants);
                }

                enchants.GetChild(buffNum).GetComponent<Text>().text = BuffManager.GetBuffByInfo(buffInfo).GetTranslatedInfo();
                enchants.GetChild(buffNum).GetComponentInChildren<Image>(true).sprite = BuffManager.Instance.GetBuffById(buffInfo.id).icon;
                enchants.GetChild(buffNum).gameObject.SetActive(true);
                buffNum++;
            }
        }

        // The layout is rebuilt on the next frame, forcing the child layouts first and then the
        // container, so the rows activated in this call are laid out again.
        UpdateEx.NextFrameRun(() =>
        {
            enchants.ForceChildLayoutUpdates();
            LayoutRebuilder.ForceRebuildLayoutImmediate(enchants.GetComponent<RectTransform>());
        });
    }

    public void SetEnchants(List<CardBuffDatas.FCardBuffData> buffList, Prop prop)
    {
        var enchants = transform.FindDeepChild("enchants");
        enchants.DeactivateAllChild();
        if (buffList != null && buffList.Count > 0)
        {
            // With no LevelComponent the level defaults to 999, so every buff with an unlockLv up
            // to 999 shows as unlocked.
            var playerLv = 999f;
            if (prop.GetComponent<LevelComponent>())
            {
                playerLv = prop.GetComponent<LevelComponent>().currentLv;
            }

            // Rows appear in ascending unlock level; e.g. at currentLv 3, a buff with unlockLv 2
            // shows white and one with unlockLv 5 shows a grey icon and dark text.
            var sortBuffList = buffList.OrderBy(b => b.unlockLv);
            // Starts at -1 because it is incremented before use, so the first buff fills row 0.
            var i = -1;
            foreach (var buff in sortBuffList)
            {
                i++;
                if (enchants.childCount <= i)
                {
                    GameManager.Instance.Spawn(enchants.GetChild(0).gameObject, enchants);
                }

                var image = enchants.GetChild(i).GetComponentInChildren<Image>(true);
                var text = enchants.GetChild(i).GetComponent<Text>();
                image.sprite = BuffManager.Instance.GetBuffById(buff.buffOvrdInfo.id).icon;
                image.color = playerLv >= buff.unlockLv ? Color.white : Color.grey;

                text.text = BuffManager.GetBuffByInfo(buff.buffOvrdInfo).GetTranslatedInfo();
                text.color = playerLv >= buff.unlockLv ? Color.white : _darkColor;

                enchants.GetChild(i).gameObject.SetActive(true);
            }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(enchants.GetComponent<RectTransform>());
    }

    public void SetDesc(List<string> buffList)
    {
        var enchants = transform.FindDeepChild("enchants");
        enchants.DeactivateAllChild();
        if (buffList != null && buffList.Count > 0)
        {
            var i = -1;
            foreach (var buff in buffList)
            {
                i++;
                if (enchants.childCount <= i)
                {
                    GameManager.Instance.Spawn(enchants.GetChild(0).gameObject, enchants);
                }

                // Plain description rows hide their icon; passing true finds the image even when
                // it is inactive.
                enchants.GetChild(i).GetComponentInChildren<Image>(true).gameObject.SetActive(false);
                enchants.GetChild(i).GetComponent<Text>().text = buffList[i];
                enchants.GetChild(i).gameObject.SetActive(true);
            }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(enchants.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Shows each child of "properties" whose name matches a stat with a meaningful value and hides
    /// the rest; it does nothing when there is no "properties" child.
    /// </summary>
    public void SetupProperty(Prop prop)
    {
        // Assembly items show the stats of the first prop in their CraftBarrack's PropTimeNumDict,
        // which must not be empty.
        if (PropManager.IsAssemblyItem(prop.id))
        {
            prop = PropManager.GetProp(prop.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key);
        }

        var hpc = prop.GetComponent<HPComponent>();
        var attacker = prop.GetComponent<AIController>();
        var properties = transform.FindDeepChild("properties");
        if (!properties)
        {
            return;
        }

        for (var i = 0; i < properties.childCount; i++)
        {
            var child = properties.GetChild(i);
            child.gameObject.SetActive(true);
            // Rows are shown only for hp above 1, attack speed above 0, damage above 0.5, nonzero
            // Armor plus armorOffset, or a range of at least 1; a child with any other name is
            // always hidden.
            if (child.name == "hp" && hpc && hpc.ModedMaxHP > 1f)
            {
                child.Find("val").GetComponent<Text>().text = hpc.ModedMaxHP.ToString();
            }
            else if (child.name == "atkSpd" && attacker && attacker.ModedAtkSpd > 0)
            {
                // Rounds to one decimal: 1.26 becomes 12.6, then 13, then 1.3.
                var atkSpd = Mathf.Round(attacker.ModedAtkSpd * 10) / 10;
                child.Find("val").GetComponent<Text>().text = $"{atkSpd}";
            }
            else if (child.name == "dmg" && attacker && attacker.ModedBaseAtk > .5f)
            {
                child.Find("val").GetComponent<Text>().text = attacker.ModedBaseAtk.ToString();
            }
            else if (child.name == "def" && hpc && hpc.Armor + hpc.armorOffset != 0f)
            {
                // The test uses Armor plus armorOffset, but the text shows Armor alone rounded to
                // one decimal, e.g. 2.34 is shown as 2.3.
                child.Find("val").GetComponent<Text>().text = $"{Mathf.Round(hpc.Armor * 10) / 10f}";
            }
            else if (child.name == "range" && attacker && attacker.GetRange() >= 1f)
            {
                child.Find("val").GetComponent<Text>().text = attacker.GetRange().ToString();
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }
    }
}
