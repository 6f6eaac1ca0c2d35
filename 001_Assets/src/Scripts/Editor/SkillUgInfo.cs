/*
 * Holds serialized references to a skill upgrade panel's parts: name and info text, an enchant
 * container, refresh and main buttons, two particle effects and a prep button. It has no behavior
 * of its own, so other code fills and wires these parts.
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


public class SkillUgInfo : BaseMonoBehaviour
{
    public UIParticle               backEffectUIParticle;
    public Text                     nameTxt;
    public Text                     infoTxt;
    public RectTransform            enchantsContent;
    public Button                   refreshBtn;   //刷新按钮
    public Button                   btn;
    public UIParticle               effectUIParticle;
    public SkillPrepBtn             skillPrepBtn;
}
