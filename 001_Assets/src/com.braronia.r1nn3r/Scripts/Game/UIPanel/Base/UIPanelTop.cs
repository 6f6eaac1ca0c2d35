/*
 * Drives a panel's top bar: a back button that closes targetPanel, a translated caption, an
 * optional subtitle, and a PropComponent listing the chosen props. Awake filters and wires
 * everything once. OnEnable refreshes the caption and prop values each time the bar is shown, and
 * OnDestroy removes the language-change listener that Awake added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.UIKit;
using Sirenix.OdinInspector;
using TEngine;
using UnityEngine;
using UnityEngine.UI;

public class UIPanelTop : BaseMonoBehaviour
{
    public Transform targetPanel;
    public I2Term labelTerm;
    /// <summary>
    /// Chosen in the inspector from props that have an image; Awake may drop misc_token before
    /// propComponent is built from this list.
    /// </summary>
    [ValueDropdown("TargetTypes")] public EPropId[] propIds;
    public Sprite exitSprite;
    public Sprite returnSprite;

    private PanelStatus _panelStatus;

    public Button backBtn;
    public Image backBtnImage;
    public Text backBtnLbTxt;
    // 副标题
    public Text gameObjectSubNameTxt;

    public PropComponent propComponent;
    private List<ValueDropdownItem> TargetTypes()
    {
        List<ValueDropdownItem> collection = new List<ValueDropdownItem>();

        foreach (EPropId _ePropId in System.Enum.GetValues(typeof(EPropId)))
        {
            if (PropManager.GetProp(_ePropId)?.Image != null)
            {
                collection.Add(new ValueDropdownItem(string.Format("{0}", _ePropId), _ePropId));
            }
        }

        return collection;
    }

    /// <summary>
    /// exitSprite is used for MainPanel and returnSprite for SubPanel; any other value leaves the
    /// back button icon as it was.
    /// </summary>
    public PanelStatus panelStatus
    {
        get => _panelStatus;
        set
        {
            this._panelStatus = value;
            switch (this._panelStatus)
            {
                case PanelStatus.MainPanel:
                    this.backBtnImage.sprite = this.exitSprite;
                    break;
                case PanelStatus.SubPanel:
                    this.backBtnImage.sprite = this.returnSprite;
                    break;
            }
        }
    }

    private void Awake()
    {
        // Filtering must come before Init, because propComponent receives its prop list only once,
        // here.
        if (SdkManager.BlockPayment())
        {
            propIds = propIds.Where(t => t != EPropId.misc_token).ToArray();
        }

        // The close listener is added only when targetPanel has an IPanel component; otherwise
        // this class gives the back button no handler.
        if (targetPanel != null && targetPanel.TryGetComponent(out IPanel panel))
        {
            backBtn.onClick.AddListener(() => panel.Close());
        }

        this.propComponent.Init(this.propIds.Select(t => new PropData(t)).ToList());
        
        GameEvent.AddEventListener(EventIds.event_changeLanguage,SetLabelName);
    }

    private void OnEnable()
    {
        SetLabelName();
        propComponent.UpdateComponent();
    }

    private void SetLabelName()
    {
        backBtnLbTxt.text = labelTerm.GetTranslation();
    }
    
    public void SetSubName(string subName)
    {
        gameObjectSubNameTxt.text = subName;
    }

    private void OnDestroy()
    {
        GameEvent.RemoveEventListener(EventIds.event_changeLanguage,SetLabelName);
    }
}
