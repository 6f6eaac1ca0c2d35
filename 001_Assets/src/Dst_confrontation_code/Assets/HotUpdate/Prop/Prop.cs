/*
 * Base component for props: holds the id, contents, tags and rarity, with lazily fetched sprite
 * and Spine accessors. It derives price and bird food from coin and bird-food entries in contains,
 * and an integer range from whichever AI, craft or buff-board component is present. Localized name
 * and info lookups fall back from the id to PropManager's translate id, then to the object's own
 * name or info. CalcUptime adds hit time into the card type info that GetCardType resolves.
 */
using I2.Loc;
using Spine.Unity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Prop : MonoBehaviour
{
    public EPropId id = EPropId.none;
    public List<EPropId> relatedProp = new List<EPropId>();
    /// <summary>
    /// Id and count pairs. A misc_coin entry is the price and a misc_birdfood entry the bird-food
    /// value.
    /// </summary>
    public FPropNum[] contains;
    public bool bSceneOnly;
    public List<ECardTag> tagList = new List<ECardTag>();
    public ERarity rarity;
    public int maxNum;
    public string info;
    public Sprite Image;
    protected SpriteRenderer _sprtRnd;

    public SpriteRenderer sprtRnd
    {
        get
        {
            if (!_sprtRnd)
            {
                _sprtRnd = GetComponent<SpriteRenderer>();
            }
            return _sprtRnd;
        }
        set => _sprtRnd = value;
    }

    protected SkeletonAnimation _skeleAnim;
    public SkeletonAnimation skeleAnim
    {
        get
        {
            if (!_skeleAnim)
            {
                _skeleAnim = GetComponentInChildren<SkeletonAnimation>();
            }
            return _skeleAnim;
        }
        set => _skeleAnim = value;
    }

    protected virtual void Start()
    {
        // Applies the team's current skin only when a Spine child and a CardData with a known team
        // exist.
        if (skeleAnim && TryGetComponent<CardData>(out var data))
        {
            var team = data.team;
            if (team != ETeamId.none &&
                TeamManager.Instance.TeamInfoDict.TryGetValue(team, out TeamManager.FTeamInfo teamInfo))
            {
                skeleAnim.initialSkinName = teamInfo.currentSkin;
                // ClearState and Initialize(true) rebuild the skeleton so the new initial skin
                // takes effect.
                skeleAnim.ClearState();
                skeleAnim.Initialize(true);
            }
        }
    }

    /// <summary>
    /// Defaults to 1 when no coin entry exists. With several coin entries, the last one wins.
    /// </summary>
    public virtual int GetPrice()
    {
        int price = 1;
        foreach (var propNum in contains)
        {
            if (propNum.id == EPropId.misc_coin)
            {
                price = propNum.num;
            }
        }

        return price;
    }
    
    /// <summary>
    /// Assigning propNum.num inside foreach compiles only because FPropNum is a reference type, so
    /// the array entry itself changes. Without a coin entry, one is appended.
    /// </summary>
    public virtual void SetPrice(int price)
    {
        bool findCoin = false;
        foreach (var propNum in contains)
        {
            if (propNum.id == EPropId.misc_coin)
            {
                propNum.num = price;
                findCoin = true;
            }
        }

        if (!findCoin)
        {
            System.Array.Resize(ref contains, contains.Length + 1);
            contains[contains.Length - 1] = new FPropNum { id = EPropId.misc_coin, num = price };
        }
    }

    /// <summary>
    /// Reads the last bird-food entry, defaulting to 1.
    /// </summary>
    public virtual int GetBirdfood()
    {
        int birdfood = 1;
        foreach (var propNum in contains)
        {
            if (propNum.id == EPropId.misc_birdfood)
            {
                birdfood = propNum.num;
            }
        }

        // A value of 1 or less is replaced by ten times the price. For example, no entry and price
        // 3 gives 30.
        if (birdfood <= 1) 
        {
            birdfood = GetPrice() * 10;
        }

        return birdfood;
    }

    /// <summary>
    /// Picks the first source that applies: an AI with a non-zero modified attack range, then a
    /// craft barrack, then a buff board. With none it returns 0.
    /// </summary>
    public int GetRange()
    {
        Vector2 awake = Vector2.zero;
        Vector2 deviation = Vector2.zero;
        var aiController = GetComponent<AIController>();
        var craft = GetComponent<CraftBarrack>();
        if (aiController  && aiController.ModedAtkRange.magnitude >0)
        {
            awake =aiController.GetSearchSize();
            deviation = aiController.ModedSearchRangeCenter - (Vector2)aiController.GetSearchTargetCenter();
        }
        else if (craft)
        {
            awake = craft.GetSearchRange();
        }
        else if (GetComponent<LandBuffBoard>())
        {
            awake = Vector2.one * (2 * GetComponent<LandBuffBoard>().range);
        }
 
        // The larger axis is truncated to int. For example, AI size (5,3) plus offset (1,0) gives
        // 6, and a buff board of range 3 gives (6,6), so also 6.
        awake += deviation;
        return (int)Mathf.Max(awake.x, awake.y);
    }

    /// <summary>
    /// Collects every contains entry into one id list and spawns it from the prop's position,
    /// pointing up.
    /// </summary>
    public virtual void SpawnContains()
    {
        List<EPropId> lootListAll = new List<EPropId>();

        for (int i = 0; i < contains.Length; i++)
        {
            lootListAll.Add(contains[i].id,contains[i].num);
        }

        ItemManager.Instance.SpawnItem(lootListAll, transform.position, Vector3.up, 0, 1f);
    }

    /// <summary>
    /// Only a null result triggers the fallbacks: first the PropManager translate id, then the
    /// GameObject name.
    /// </summary>
    public string GetTranslatedName()
    {
        var ret = LocalizationManager
            .GetTranslation($"{ETranslateType.Prop.ToString()}/{id.ToString()}/{ETranslateType.PropName.ToString()}");
        if (ret == null)
        {
            ret = LocalizationManager
                .GetTranslation($"{ETranslateType.Prop.ToString()}/{PropManager.GetTranslatePropId((id)).ToString()}/{ETranslateType.PropName.ToString()}");
            ret ??= name;
        }

        return ret;
    }

    public string GetTranslatedInfo()
    {
        var ret = LocalizationManager.GetTranslation($"{ETranslateType.Prop.ToString()}/{id.ToString()}/{ETranslateType.PropInfo.ToString()}");
        if (ret == null)
        {
            ret = LocalizationManager
                .GetTranslation($"{ETranslateType.Prop.ToString()}/{PropManager.GetTranslatePropId((id)).ToString()}/{ETranslateType.PropInfo.ToString()}");
            ret ??= info;
        }

        return ret;
    }

    /// <summary>
    /// Falls back to the object's name when no key yields a translation.
    /// </summary>
    public string GetInteractiveName(int index)
    {
        string key_format = "{0}/{1}/{2}/{3}";
        key_format = string.Format(key_format, ETranslateType.Prop, PropManager.GetTranslatePropId(id), index.ToString(), ETranslateType.PropInteractiveName);
        var ret = LocalizationManager
            .GetTranslation(string.Format(key_format, ETranslateType.Prop, id, index, ETranslateType.PropInteractiveName));
        ret ??= LocalizationManager.GetTranslation(key_format);
        ret ??= name;
        return ret;
    }

    public string GetInteractiveInfo(int index)
    {
        string key_format = "{0}/{1}/{2}/{3}";
        key_format = string.Format(key_format, ETranslateType.Prop, PropManager.GetTranslatePropId(id), index.ToString(), ETranslateType.PropInteractiveInfo);
        var ret = LocalizationManager
            .GetTranslation(string.Format(key_format, ETranslateType.Prop, id, index, ETranslateType.PropInteractiveInfo));
        ret ??= LocalizationManager.GetTranslation(key_format);
        ret ??= info;
        return ret;
    }

    /// <summary>
    /// Unlike the other lookups, an empty string also counts as missing here.
    /// </summary>
    public string GetTranslatedInfoSim()
    {
        var ret = LocalizationManager.GetTranslation($"{ETranslateType.Prop}/{id}/{ETranslateType.PropInfoSim}");
        if (!string.IsNullOrEmpty(ret))
        {
            return ret;
        }

        return GetTranslatedInfo();
    }

    /// <summary>
    /// Time of the last counted hit, the gap after which a new counting run starts, and the
    /// receiver locked for the current run.
    /// </summary>
    private float uptimeTimestamp = 0;
    private float uptimeMaxInterval = 3f;
    private Transform dmgReciver;
    /// <summary>
    /// After a gap of more than three seconds, a call starts a new run: it adds 1 and locks onto
    /// this receiver.
    /// </summary>
    public void CalcUptime(Transform reciver)
    {
        float uptimeAdd = 0;

        // For example, hits at 10 s and 11.5 s on one target add 1 then 1.5. A hit on another
        // target at 13 s adds nothing, and one at 17 s starts anew with 1.
        if (Time.time - uptimeTimestamp > uptimeMaxInterval)
        {
            uptimeAdd = 1;
            dmgReciver = reciver;
            uptimeTimestamp = Time.time;
        }
        else
        {
            // Within the window only the locked receiver counts.
            if (reciver != dmgReciver)
            {
                return;
            }
           
            uptimeAdd = Time.time - uptimeTimestamp;
            uptimeTimestamp = Time.time;
        }
        var mgr = BuildManager.Instance;
        FCardTypeInfo typeInfo = GetCardType();

        if (typeInfo != null)
        {
            typeInfo.uptime += uptimeAdd;
        }
        UpdateEx.NextFrameRun(() =>
        {
            if(this == null || transform == null ||  gameObject == null || reciver==null)
            {
                return;
            }
            // Checked a frame later. A dead receiver resets the timestamp, so the next hit starts
            // a new run.
            if (reciver.TryGetComponent(out HPComponent hp) && !hp.IsAlive())
            {
                uptimeTimestamp = 0;
            }
        });
    }

    /// <summary>
    /// Resolves the card through the prop's own Building, then a Servant's active barrack building,
    /// then an SServant's master building. When nothing matches, the result is null.
    /// </summary>
    public FCardTypeInfo GetCardType()
    {
        var mgr = BuildManager.Instance;
        FCardTypeInfo typeInfo = null;
        if (TryGetComponent(out Building building)
            && building.inCard != null
            && mgr.GetCardTypeInfo(building.inCard.id, out typeInfo))
        {
            return typeInfo;
        }
        else if (TryGetComponent(out Servant servant)
                 && servant.barrack
                 && servant.barrack.gameObject.activeSelf
                 && servant.barrack.thisBuilding?.inCard != null
                 && mgr.GetCardTypeInfo(servant.barrack.thisBuilding.inCard.id, out typeInfo))
        {
            return typeInfo;
        }
        else if (TryGetComponent(out SServant sServant) && sServant.master != null)
        {
            if (sServant.master.TryGetComponent(out Building sBuilding)
                && sBuilding.inCard != null
                && mgr.GetCardTypeInfo(sBuilding.inCard.id, out typeInfo))
            {
                return typeInfo;
            }

            // An SServant whose master has no usable card falls back to the Servant barrack path.
            if (TryGetComponent(out Servant sbServant)
                && sbServant.barrack
                && sbServant.barrack.gameObject.activeSelf
                && sbServant.barrack.thisBuilding?.inCard != null)
            {
                mgr.GetCardTypeInfo(sbServant.barrack.thisBuilding.inCard.id, out typeInfo);
                return typeInfo;
            }
        }
         
        return typeInfo;
    }

    /// <summary>
    /// Rebuilds tagList from scratch; FindObjectOfType runs on every call.
    /// </summary>
    public void AddTag()
    {
        tagList.Clear();
        var groups = FindObjectOfType<TeamManager>().TeamPresetDict;

        foreach (var group in groups)
        {
            foreach (var card in group.Value.cards)
            {
                if (PropManager.IsSameKind(card, id))
                {
                    ECardTag tag = ECardTag.none;
                    // A group key that is not an ECardTag name adds nothing for that group.
                    bool success = System.Enum.TryParse(group.Key.ToString(), out tag);
                    if (!success)
                    {
                        break;
                    }
                    tagList.Add(tag);
                    break;
                }
            }
        }

        // The major or minor tag depends only on the first tag found.
        if (tagList.Count > 0 && tagList[0] != ECardTag.none)
        {
            tagList.Add(ECardTag.major);
        }else if (tagList.Count >0 && tagList[0] == ECardTag.none)
        {
            tagList.Add(ECardTag.minor);
        }

        // Each prop gets exactly one of grounded or barrier, decided by these two layer numbers.
        if (gameObject.layer == 22 ||gameObject.layer == 11)
        {
            tagList.Add(ECardTag.grounded);    
        }
        else
        {
            tagList.Add(ECardTag.barrier);
        }

        // Assembly items return here, so they never also get the tower tag.
        if (PropManager.IsAssemblyItem(id))
        {
            tagList.Add(ECardTag.assembly);
            return;
        }

        if (PropManager.IsBuilding(id))
        {
            tagList.Add(ECardTag.tower);
        }
    }

    /// <summary>
    /// Joins the translated tag terms with spaces. An empty tagList gives an empty string.
    /// </summary>
    public string GetTranslatedTag()
    {
        var tagStr = "";
        foreach (var tag in tagList)
        {
            tagStr += $"{LocalizationManager.GetTermTranslation($"{ETranslateType.ECardTag.ToString()}/{tag.ToString()}")} ";
        }
        tagStr = tagStr.Trim();

        return tagStr;
    }
}
