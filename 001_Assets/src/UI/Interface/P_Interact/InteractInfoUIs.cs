/*
 * Holds serialized references for an enchant card: particle effects, a prep button, an enchant
 * container, name and info text, a price label and icon, and the main and refresh buttons. It has
 * no logic of its own.
 */
using Builtin.Common;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using BraroNia.IApplication;
using Coffee.UIExtensions;
using Config;
using Config.LubanConfig;
using Extensions;
using HyperScrollDemo;
using DG.Tweening;


public class EnchantCardInfo : BaseMonoBehaviour
{
    public UIParticle       backEffectUIParticle;
    public BuildPrepBtn     buildPrepBtn;
    public UIParticle       effectUIParticle;
    public RectTransform    enchantsContent;
    public Text             nameTxt;
    public Text             infoTxt;
    public Button           btn;
    //刷新按钮
    public Text             priceText;
    public Image            priceImg;
    public Button           refreshBtn;
}
