/*
 * Renders one tile for a value from one of five enum families (EPropId, ETeamId, EBuffId,
 * ETeamSkin, EScene). For each value it looks up a sprite, a name and a count, and tints the
 * background by type or rarity. Every SetData overload stores the value in target and then calls
 * SetDirty. SetDirty resets transforms and hides the team mask, frame, skin badge and edge light
 * before UpdateContent fills in the type-specific content, so a reused tile never keeps styling
 * from its previous value. Clicks reach clickCallback through the Button listener added in Awake,
 * and LineLightEffect picks its sweep variant from the current target.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Framework.Resource;
using TEngine;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using Extensions;
using Framework.Language;

public class ObjectItem : BaseMonoBehaviour
{
    
    /// <summary>
    /// Holds a boxed value of one of the five supported enums; UpdateContent switches on its
    /// runtime type, so a value of any other enum leaves icon, texts and colour untouched apart
    /// from the reset done by SetDirty.
    /// </summary>
    [SerializeField][ValueDropdown("TargetTypes"),OnValueChanged("OnTargetChanged")] public Enum target;
    
    public Image bg;
    public Image icon;
    public Image mask;
    public Image frame;
    public Text number;
    public Text label;
    public Image skinSign;
    public Image edgeLight;
    public Text ownedText;

    /// <summary>
    /// Fallback icon for a team skin whose team preset cannot be found.
    /// </summary>
    [SerializeField] private Reference<Sprite> _teamSkinSprite;
    [SerializeField] private Reference<Sprite> _sceneSprite;
    [SerializeField] private Reference<Sprite> _overrideDiamondSprite;
    
    /// <summary>
    /// Background sprite used only for buff items; SetDirty puts _normalBackgroundSprite back on
    /// every refresh.
    /// </summary>
    [SerializeField] private Reference<Sprite> _treasureBackgroundSprite;
    [SerializeField] private Reference<Sprite> _normalBackgroundSprite;
    
    /// <summary>
    /// Background tint per rarity, with each channel written as a 0–255 value divided by 255. The
    /// keys must cover every rarity a prop can carry, because UpdateContent indexes this dictionary
    /// directly.
    /// </summary>
    [SerializeField] private Dictionary<ERarity, Color> _rarityColors = new()
    {
        { ERarity.common, new Color(226.0f / 255.0f, 226.0f / 255.0f, 226.0f / 255.0f, 1.0f) },
        { ERarity.rare, new Color(236.0f / 255.0f, 255.0f / 255.0f, 69.0f / 255.0f, 1.0f) },
        { ERarity.legend, new Color(254.0f / 255.0f, 189.0f / 255.0f, 98.0f / 255.0f, 1.0f) },
    };

    /// <summary>
    /// The defaults of _teamColor, _skinColor and _sceneColor hold the same values as the legend
    /// rarity colour, which matters for the colour test in LineLightEffectOther.
    /// </summary>
    [SerializeField] private Color _teamColor = new(254.0f / 255.0f, 189.0f / 255.0f, 98.0f / 255.0f, 1.0f);

    [SerializeField] private Color _buffColor = new(145.0f / 255.0f, 117.0f / 255.0f, 191.0f / 255.0f, 1.0f);

    [SerializeField] private Color _skinColor = new(254.0f / 255.0f, 189.0f / 255.0f, 98.0f / 255.0f, 1.0f);

    [SerializeField] private Color _sceneColor = new(254.0f / 255.0f, 189.0f / 255.0f, 98.0f / 255.0f, 1.0f);

    /// <summary>
    /// Invoked by the Button listener from Awake; SetAction replaces it rather than adding to it.
    /// </summary>
    public UnityAction clickCallback;

    /// <summary>
    /// Read for every ETeamId target in UpdateContent, so it must be assigned before a team is
    /// displayed.
    /// </summary>
    public TransformSettings teamTransformSettings;
    [SerializeField] private Reference<Sprite> teamFrameSprite;
    [SerializeField] private Reference<Sprite> teamMaskSprite;

    public TransformSettings diamondTransformSettings;

    [Header("SkinItemAnimation")] 
    public Material hightLightMat;
    /// <summary>
    /// Seconds the team particle effects keep playing after the sweep before they are stopped.
    /// </summary>
    public float pickCardDuration = 0.5f;

    /// <summary>
    /// Scale is applied to all three axes of mask and frame, and rotation is set as their local
    /// Euler angles.
    /// </summary>
    public class TransformSettings
    {
        public float scale;
        public Vector3 rotation;
    }

    /// <summary>
    /// Expects a Button on the same GameObject. The listener forwards to whatever clickCallback
    /// holds at click time, so SetAction can be called later.
    /// </summary>
    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(ClickCallback);
    }
    
    /// <summary>
    /// Odin dropdown source for target. It walks five enums and lists a value only when its manager
    /// returns an asset for it. Entries are grouped by the enum name, so "EPropId/misc_diamond"
    /// appears inside an EPropId submenu.
    /// </summary>
    private List<ValueDropdownItem> TargetTypes()
    {
        List<ValueDropdownItem> collection = new List<ValueDropdownItem>();

        foreach (EPropId _ePropId in System.Enum.GetValues(typeof(EPropId)))
        {
            if (PropManager.GetProp(_ePropId)?.Image != null)
            {
                collection.Add(new ValueDropdownItem(string.Format("{0}/{1}", nameof(EPropId), _ePropId), _ePropId));
            }
        }

        foreach (ETeamId _eTeamId in System.Enum.GetValues(typeof(ETeamId)))
        {
            if (TeamManager.Instance.GetPresetTeamByTeamId(_eTeamId)?.img != null)
            {
                collection.Add(new ValueDropdownItem(string.Format("{0}/{1}", nameof(ETeamId), _eTeamId), _eTeamId));
            }
        }

        foreach (EBuffId _eBuffId in System.Enum.GetValues(typeof(EBuffId)))
        {
            if (BuffManager.Instance.GetBuffById(_eBuffId)?.icon != null)
            {
                collection.Add(new ValueDropdownItem(string.Format("{0}/{1}", nameof(EBuffId), _eBuffId), _eBuffId));
            }
        }
        
        // Skins are offered only when the preset of the team from ToTeamId lists that skin in
        // skinList.
        foreach (ETeamSkin _eTeamSkin in System.Enum.GetValues(typeof(ETeamSkin)))
        {
            TeamManager.FTeamPreset teamPreset = TeamManager.Instance.GetPresetTeamByTeamId(_eTeamSkin.ToTeamId());
            if (teamPreset != null && teamPreset.skinList.Exists(t => t.skin == _eTeamSkin))
            {
                collection.Add(new ValueDropdownItem(string.Format("{0}/{1}", nameof(ETeamSkin), _eTeamSkin), _eTeamSkin));
            }
        }
        
        foreach (EScene _eScene in System.Enum.GetValues(typeof(EScene)))
        {
            if (DecorationManager.Instance.GetCampById(_eScene)?.img != null)
            {
                collection.Add(new ValueDropdownItem(string.Format("{0}/{1}", nameof(EScene), _eScene), _eScene));
            }
        }

        return collection;
    }

    /// <summary>
    /// Refreshes the preview when the inspector value changes; num 0 makes props and teams show the
    /// player's owned amount.
    /// </summary>
    private void OnTargetChanged()
    {
        SetDirty(0);
    }
    
    /// <summary>
    /// Forces background alpha back to 1 because the styled overload sets it to 0, and tiles can be
    /// reused.
    /// </summary>
    public ObjectItem SetData(Enum value, int num = 1, bool showLabel = false)
    {
        this.target = value;
        SetDirty(num);
        label.gameObject.SetActive(showLabel);
        bg.color = new Color(bg.color.r, bg.color.g, bg.color.b, 1f);
        return this;
    }

    /// <summary>
    /// Shows from/fromNum first. After waitTime it fades label, number, ownedText and icon out over
    /// tweenTime; when the icon fade completes it switches to to/toNum and fades label, number and
    /// icon back in, leaving ownedText hidden. For example, waitTime 1 and tweenTime 0.3 swap the
    /// content at about 1.3 s and finish at about 1.6 s.
    /// </summary>
    public ObjectItem SetData(Enum from, int fromNum, Enum to, int toNum, float waitTime, float tweenTime, bool showLabel = false)
    {
        target = from;
        SetDirty(fromNum);
        label.gameObject.SetActive(showLabel);
        bg.color = new Color(bg.color.r, bg.color.g, bg.color.b, 1f);
        ownedText.gameObject.SetActive(true);
        Color cTemp = ownedText.color;
        ownedText.color = new Color(cTemp.r, cTemp.g, cTemp.b, 1f);
        UpdateEx.DelayRun(waitTime, () =>
        {
            label.DOFade(0f, tweenTime);
            number.DOFade(0f, tweenTime);
            ownedText.DOFade(0f, tweenTime);
            icon.DOFade(0f, tweenTime).OnComplete(() =>
            {
                target = to;
                // Calls UpdateContent rather than SetDirty, so a mask, frame or skin badge
                // switched on for from stays visible when to is of a different type.
                UpdateContent(toNum);
                label.DOFade(1f, tweenTime);
                number.DOFade(1f, tweenTime);
                icon.DOFade(1f, tweenTime);
            });
        });
        return this;
    }

    /// <summary>
    /// The style handlers run after SetDirty, so they override the background alpha and the text
    /// visibility that the refresh leaves.
    /// </summary>
    public ObjectItem SetData(Enum value, int num, ObjectItemStyle style, bool showLabel = false)
    {
        target = value;
        SetDirty(num);
        // 屏蔽掉按钮功能
        GetComponent<Button>().enabled = false;


        switch (style)
        {
            
            case ObjectItemStyle.Reward:
                RewardTypeHandle(showLabel);
                break;
            case ObjectItemStyle.Gift:
                GiftStyleHandle();
                break;
            
        }
        return this;
    }
    /// <summary>
    /// Leaves only the icon visible by making the background transparent and hiding the count and
    /// label.
    /// </summary>
    public void GiftStyleHandle()
    {
        bg.color = new Color(bg.color.r, bg.color.g, bg.color.b, 0);
        number.gameObject.SetActive(false);
        label.gameObject.SetActive(false);
        
        icon.transform.localScale =  Vector3.one;
    }

    /// <summary>
    /// Sizes the icon to the sprite's texture rect and shrinks it proportionally when either side
    /// exceeds maxWH. For example, a 112×80 sprite with maxWH 56 gets scale 56/112 = 0.5 and
    /// becomes 56×40, while a 40×30 sprite stays 40×30.
    /// </summary>
    public void SetRewardSprite(Sprite sprite,float maxWH = 56f)
    {
        var image=  icon;
        image.sprite = sprite;
        float width = sprite.textureRect.width;
        float height = sprite.textureRect.height;
        
        if (width > maxWH || height > maxWH)
        {
            float max = Mathf.Max(sprite.textureRect.width, sprite.textureRect.height);
            float scaleScale = maxWH / max;
            width = scaleScale * sprite.textureRect.width;
            height = scaleScale * sprite.textureRect.height;
        }
        image.rectTransform.sizeDelta = new Vector2(width, height);
    }
    /// <summary>
    /// Transparent background with the count shown; label visibility follows showLabel.
    /// </summary>
    public void RewardTypeHandle(bool showLabel)
    {
        bg.color = new Color(bg.color.r, bg.color.g, bg.color.b, 0);
        number.gameObject.SetActive(true);
        label.gameObject.SetActive(showLabel);
    }

    private void ClickCallback()
    {
        clickCallback?.Invoke();
    }

    public ObjectItem SetAction(UnityAction action)
    {
        this.clickCallback = action;

        return this;
    }

    /// <summary>
    /// UpdateContent only switches decorations on, so this resets every piece of per-type styling
    /// first. skinSign rests at half scale. The mask and frame GameObjects stay active but their
    /// Image components are disabled, so only the team branch shows them.
    /// </summary>
    public void SetDirty(int num)
    {
        bg.sprite = _normalBackgroundSprite.Get();
        icon.transform.localScale = Vector3.one;
        icon.transform.localEulerAngles = Vector3.zero;
        
        mask.transform.localScale = Vector3.one;
        mask.transform.localEulerAngles = Vector3.zero;

        frame.transform.localScale = Vector3.one;
        frame.transform.localEulerAngles = Vector3.zero;

        skinSign.transform.localScale = Vector3.one*0.5f;
        skinSign.transform.localEulerAngles = Vector3.zero;

        mask.transform.gameObject.SetActive(true);
        frame.transform.gameObject.SetActive(true);
        mask.enabled = false;
        frame.enabled = false;
        skinSign.gameObject.SetActive(false);
        
        edgeLight.gameObject.SetActive(false);
        
        UpdateContent(num);
    }

    /// <summary>
    /// Hides the count when ClientExtension.GetServerLimit returns 1 for target. When a type's
    /// lookup returns null, the previous icon and texts stay on the tile.
    /// </summary>
    private void UpdateContent(int num)
    {
        number.SetVisible(ClientExtension.GetServerLimit(target) != 1);
        
        // The icon's SoftMaskable is switched off on every refresh, and only the team branch turns
        // it back on.
        var softMask = icon.GetComponent<Coffee.UISoftMask.SoftMaskable>();
        if (softMask)
        {
            softMask.enabled = false;
        }
        
        switch (target)
        {
            case EPropId ePropId:
            {
                Prop prop = PropManager.GetProp(ePropId);

                if (prop != null)
                {
                    this.icon.sprite = prop.Image;
                    // A num of 0 or below shows the player's current amount instead, as in
                    // SetData(prop, 0).
                    this.number.text = num <= 0 ? $"{SdkManager.Player.GetValue(ePropId)}" : $"{num}";
                    this.label.text = prop.GetTranslatedName();
                    this.bg.color = this._rarityColors[prop.rarity];
                    
                    // Suffixes of the enum name override the prop's own rarity: _s uses the common
                    // colour, _m the rare colour and _l the legend colour.
                    string _temp = ePropId.ToString();
                    if (_temp.EndsWith("_s"))
                    {
                        this.bg.color = this._rarityColors[ERarity.common];
                    }
                    else if (_temp.EndsWith("_m"))
                    {
                        this.bg.color = this._rarityColors[ERarity.rare];
                    }
                    else if (_temp.EndsWith("_l"))
                    {
                        this.bg.color = this._rarityColors[ERarity.legend];
                    }
                }

                // Runs even when the prop lookup failed, so these two ids always get the legend
                // background.
                switch (ePropId)
                {
                    case EPropId.misc_diamond or EPropId.misc_token:
                    {
                        this.bg.color = this._rarityColors[ERarity.legend];

                        break;
                    }
                }

                break;
            }
            case ETeamId eTeamId:
            {
                TeamManager.FTeamPreset teamPreset = TeamManager.Instance.GetPresetTeamByTeamId(eTeamId);
                if (teamPreset != null)
                {
                    icon.sprite = teamPreset.img;
                    number.text = num <= 0 ? $"{SdkManager.Player.GetValue(eTeamId)}" : $"{num}";
                    label.text = Lang.TF("ETeamId/itemName", "{0}契约", teamPreset.GetTranslatedName());
                    bg.color = _teamColor;
                }
                
                if (softMask)
                {
                    softMask.enabled = true;
                }

                // Team tiles show the mask and frame sprites with the same scale and rotation, and
                // they also get the soft mask on the icon.
                ObjectItem.TransformSettings teamTransformSettings = this.teamTransformSettings;
                mask.transform.localScale = Vector3.one*teamTransformSettings.scale;
                mask.transform.localEulerAngles = teamTransformSettings.rotation;
                
                mask.sprite = teamMaskSprite.Get();

                frame.transform.localScale = Vector3.one*teamTransformSettings.scale;
                frame.transform.localEulerAngles = teamTransformSettings.rotation;
                frame.sprite = teamFrameSprite.Get();
                
                mask.enabled = true;
                frame.enabled = true;

                break;
            }
            case EBuffId eBuffId:
            {
                FBuff buffPreset = BuffManager.Instance.GetBuffById(eBuffId);
                if (buffPreset != null)
                {
                    icon.sprite = buffPreset.icon;
                    number.text = num.ToString();
                    label.text = buffPreset.GetTranslatedName();
                    bg.color = _buffColor;
                }
                // Set outside the null check, so buffs get the treasure background even without a
                // preset.
                bg.sprite = _treasureBackgroundSprite.Get();

                break;
            }
            case ETeamSkin eTeamSkinSkin:
            {
                ETeamId eTeamId = eTeamSkinSkin.ToTeamId();

                TeamManager.FTeamPreset teamPreset = TeamManager.Instance.GetPresetTeamByTeamId(eTeamId);

                // The count always shows num and never the owned amount.
                this.icon.sprite = teamPreset != null ? teamPreset.img : this._teamSkinSprite.Get();
                this.number.text = $"{num}";
                this.label.text = eTeamSkinSkin.GetTranslatedName();
                this.bg.color = this._skinColor;
                this.skinSign.gameObject.SetActive(true);

                break;
            }
            case EScene eTeamScene:
            {
                // A found scene always uses _sceneSprite as its icon rather than an image from the
                // camp scene.
                DecorationManager.FCampScene campScene = DecorationManager.Instance.GetCampById(eTeamScene);
                
                if (campScene != null)
                {
                    this.icon.sprite = this._sceneSprite.Get();
                    this.number.text = $"{num}";
                    this.label.text = campScene.GetTranslatedName();
                    this.bg.color = this._sceneColor;
                }

                break;
            }
        }
    }

    /// <summary>
    /// Team and skin targets get a follow-up effect after the sweep; every other target goes
    /// through LineLightEffectOther.
    /// </summary>
    public void LineLightEffect()
    {
        switch (target)
        {
            case ETeamId eTeamId:
            {
                LineLightEffect(eTeamId); break;
            }
            case ETeamSkin eTeamSkinSkin:
            {
                LineLightEffect(eTeamSkinSkin); break;
            }
            default:
            {
                LineLightEffectOther();break;
            }
        }
    }

    private void LineLightEffectOther()
    {
        // Sweeps only when the background equals the legend colour. That covers legend-tinted
        // props, misc_diamond and misc_token, and scene tiles while _sceneColor keeps its default.
        if (bg.color == _rarityColors[ERarity.legend])
        {
            // Does nothing if no descendant named hightlight exists. Its child 0 slides from x 50
            // to x -65 over 0.5 s while the CanvasGroup is visible.
            Transform lineLight = transform.FindDeepChild("hightlight");
            if (!lineLight)
            {
                return;
            }
            
            CanvasGroup canvasGroup = lineLight.GetComponent<CanvasGroup>();
            
            canvasGroup.alpha = 1;
            lineLight.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(50, 0);
            lineLight.GetChild(0).GetComponent<RectTransform>().DOAnchorPosX(-65, 0.5f).OnComplete(() =>
            {
                canvasGroup.alpha = 0;
            });
        }
    }

    private void LineLightEffect(ETeamId teamId)
    {
        Transform lineLight = transform.FindDeepChild("hightlight");
        if (!lineLight)
        {
            return;
        }
        CanvasGroup canvasGroup = lineLight.GetComponent<CanvasGroup>();
        
        canvasGroup.alpha = 1;
        lineLight.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(50, 0);
        lineLight.GetChild(0).GetComponent<RectTransform>().DOAnchorPosX(-65, 0.5f).OnComplete(() =>
        {
            canvasGroup.alpha = 0;
            // Particles play only when the player holds more than one of this team; both systems
            // are placed at (35, -35).
            if (SdkManager.Player.GetValue(teamId) > 1)
            {
                var effect = transform.Find("effect").GetComponent<Coffee.UIExtensions.UIParticle>();
                var backEffect = transform.Find("backEffect").GetComponent<Coffee.UIExtensions.UIParticle>();
                effect.gameObject.SetActive(true);
                backEffect.gameObject.SetActive(true);
                effect.rectTransform.anchoredPosition = new Vector2(35f, -35f);
                backEffect.rectTransform.anchoredPosition = new Vector2(35f, -35f);
                effect.Play();
                backEffect.Play();

                var s = DOTween.Sequence();
                // An independent update keeps the stop timer running regardless of Time.timeScale;
                // after pickCardDuration both systems are stopped and deactivated.
                s.SetUpdate(true);
                s.AppendInterval(pickCardDuration);
                s.AppendCallback(() =>
                {
                    effect.Stop();
                    backEffect.Stop();
                    effect.gameObject.SetActive(false);
                    backEffect.gameObject.SetActive(false);
                });
            }
        });
    }

    private void LineLightEffect(ETeamSkin skinId)
    {
        Transform lineLight = transform.FindDeepChild("hightlight");
        if (!lineLight)
        {
            return;
        }
        
        CanvasGroup canvasGroup = lineLight.GetComponent<CanvasGroup>();
        
        canvasGroup.alpha = 1;
        lineLight.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(50, 0);
        lineLight.GetChild(0).GetComponent<RectTransform>().DOAnchorPosX(-65, 0.5f).OnComplete(() =>
        {
            canvasGroup.alpha = 0;
            // After the sweep the edge light stays on at (35, -35) until the next SetDirty hides
            // it.
            edgeLight.rectTransform.anchoredPosition = new Vector2(35, -35);
            edgeLight.gameObject.SetActive(true);
        });
    }
    
    /// <summary>
    /// Selects the post-processing applied by the styled SetData overload.
    /// </summary>
    public enum ObjectItemStyle
    {
        Reward,
        Gift
    }
}
