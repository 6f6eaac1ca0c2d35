/*
 * Base component for world objects the player interacts with through a UI panel. BeginInteract
 * opens the panel and marks the object busy. Each OnInteract raises interactCount and calls
 * EndInteract once CheckInteractable fails. EndInteract hides the panel and raises the static
 * OnInteractableEnd. Per-option queries such as image, name, info and price take the clicked
 * button and key on its parent's sibling index, so subclasses describe options by slot number.
 * While enabled, the object keeps its indicator in step with its flags and spawns its panel ahead
 * of use when event_loadAllInteractable is raised.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Events;
using TEngine;
using Framework.Factory;
using Framework.Resource;

public class Interactable : SerializedMonoBehaviour
{
    public bool canInteract = true;
    [HideInInspector]
    public bool tampDisableInteractable = false;

    [HeaderAttribute("TODO: 后续尽可能改成Prefab")]
    [SerializeField] protected UIPanel InteractPanel;
    /// <summary>
    /// When set, the getter loads the panel prefab from this path instead of cloning InteractPanel
    /// or falling back to the shared window panel.
    /// </summary>
    [SerializeField] protected string path = string.Empty;

    public virtual UIPanel InteractUIPanel
    {
        // Resolves a live panel and caches it in InteractPanel. With no panel and no path, the
        // shared UIInteractiveWindowPanel is used. A panel whose GameObject is in a valid scene is
        // already an instance and is returned. A prefab asset has no valid scene, so it is spawned
        // under WindowUICanvas: the first read clones it and later reads return that clone.
        get
        {
            if (InteractPanel == null && string.IsNullOrEmpty(path) && UIManager.Instance)
            {
                InteractPanel = UIManager.Instance.UIInteractiveWindowPanel;
            }
            if (InteractPanel)
            {
                if (InteractPanel.gameObject.scene.IsValid())
                {
                    return InteractPanel;
                }
            }
            if (!string.IsNullOrEmpty(path))
            {
                var prefab = AssetsLoader.LoadAssetSync<UIPanel>(path);
                InteractPanel = SpawnFactory.Spawn(prefab, UIManager.Instance.WindowUICanvas);
            }
            else
            {
                InteractPanel = SpawnFactory.Spawn(InteractPanel, UIManager.Instance.WindowUICanvas);
            }
            return InteractPanel;
        }
        set
        {
            InteractPanel = value;
        }
    }

    public void SetInteract(bool bInteract)
    {
        canInteract = bInteract;
    }
    /// <summary>
    /// Set by BeginInteract and cleared by EndInteract, so a repeated open or close does nothing.
    /// </summary>
    public bool bInteracting;
    /// <summary>
    /// Counts OnInteract calls since the last OnEnable; subclasses check it against their limits in
    /// CheckInteractable.
    /// </summary>
    public int interactCount;
    public List<Sprite> interactImgs;

    public Vector3 indicatorOffset = Vector3.up;
    public Vector2 offscreenBoundMod = new Vector2(0.95f, 0.95f);
    public bool bShowIndicator;
    public bool bIndicateWhenOffscreen;
    public bool bOnlyFirstTime;
    public bool bRotateIndicatorWhenOffscreen;
    protected UIInteractiveIndicator indicator;

    public System.Func<Interactable, Interactable> GetNextInteractable;// 目前作用：用泡泡俘获机器鸟和神器

    /// <summary>
    /// Decide whether to bond to the homebase,
    /// </summary>
    [HideInInspector]
    public bool canCheckBond;

    public List<string> names = new List<string>();
    [TextArea]
    public List<string> infos = new List<string>();

    public static UnityAction<GameObject> OnInteractableEnd;

    public bool skipLoadAllInteractable;
    /// <summary>
    /// Resetting the count on each enable gives a reused object a fresh start; the listener added
    /// here is removed in OnDisable.
    /// </summary>
    public virtual void OnEnable()
    {
        RefreshShowIndicator();
        interactCount = 0;
        GameEvent.AddEventListener(EventIds.event_loadAllInteractable, LoadInteractUIPanel);
    }

    /// <summary>
    /// Reading InteractUIPanel forces the panel to spawn early, and it is then hidden until
    /// BeginInteract shows it.
    /// </summary>
    private void LoadInteractUIPanel()
    {
        if (skipLoadAllInteractable) return;
        var go = InteractUIPanel.gameObject;
        go.SetActive(false);
        Debug.Log($"Load InteractUIPanel {go.GetType()}");
    }

    public virtual void OnDisable()
    {
        if (indicator && indicator.transform)
        {
            indicator.gameObject.SetActive(false);
        }
        GameEvent.RemoveEventListener(EventIds.event_loadAllInteractable, LoadInteractUIPanel);
    }

    public virtual void BeginInteract()
    {
        Debug.Log($"Interactable BeginInteract bInteracting:{bInteracting}");
        if (!bInteracting && InteractUIPanel)
        {
            bInteracting = true;
            InteractUIPanel?.SetActive(true, this);
        }
    }
    public virtual void EndInteract()
    {
        Debug.Log($"Interactable EndInteract bInteracting:{bInteracting}");
        if (bInteracting)
        {
            bInteracting = false;
            InteractUIPanel?.SetActive(false, this);
            OnInteractableEnd?.Invoke(gameObject);
        }
    }
    /// <summary>
    /// Some conditions for the interactable to reset
    /// </summary>
    /// <returns></returns>
    public virtual bool CheckInteractable()
    {
        return canInteract && !tampDisableInteractable;
    }

    /// <summary>
    /// A button's slot is its parent's sibling index, so with the base GetBtnNum of 1 only slot 0
    /// is active.
    /// </summary>
    public virtual bool IsBtnActive(Transform btn = null)
    {
        return btn.parent.GetSiblingIndex() < GetBtnNum();
    }

    public virtual void OnInteract(Transform btn = null)
    {
        // The count rises before the check, so count-based limits in CheckInteractable already
        // include this use.
        interactCount++;
        if (!CheckInteractable())
        {
            EndInteract();
        }
    }

    public virtual Sprite GetImg(Transform btn = null)
    {
        // Returns the slot's own image, else the first image, or null when interactImgs is empty.
        if (btn && interactImgs.Count > btn.parent.GetSiblingIndex())
        {
            return interactImgs[btn.parent.GetSiblingIndex()];
        }
        if (interactImgs.Count > 0)
        {
            return interactImgs[0];
        }
        return null;
    }

    public virtual int GetPrice(Transform btn = null)
    {
        return 0;
    }

    public virtual int GetBirdfood(Transform btn = null)
    {
        return 0;
    }

    public virtual int GetBtnNum()
    {
        return 1;
    }

    public virtual int GetNum(Transform btn = null)
    {
        return 1;
    }

    public virtual string GetName(Transform btn = null)
    {
        string result = "";

        // For a slot with a names entry, the localized term Prop/id/slot/PropInteractiveName is
        // tried first, and names[slot] is used when it is empty or there is no Prop. Otherwise the
        // Prop's translated name is returned, or "" without a Prop.
        if (btn && names.Count > btn.parent.GetSiblingIndex())
        {
            if (GetComponent<Prop>())
            {
                result = I2.Loc.LocalizationManager.GetTranslation($"{ETranslateType.Prop}/{(GetComponent<Prop>().id)}/{btn.parent.GetSiblingIndex()}/{ETranslateType.PropInteractiveName}");
            }
            if (string.IsNullOrEmpty(result))
            {
                result = names[btn.parent.GetSiblingIndex()];
            }
        }
        else
        {
            if (GetComponent<Prop>())
            {
                result = GetComponent<Prop>().GetTranslatedName();
            }
        }
        return result;
    }

    public virtual string GetInfo(Transform btn = null)
    {
        string result = "";
        // Same pattern as GetName with the PropInteractiveInfo term; a missing translation falls
        // back to names[slot].
        if (btn && names.Count > btn.parent.GetSiblingIndex())
        {
            if (GetComponent<Prop>())
            {
                result = I2.Loc.LocalizationManager.GetTranslation($"{ETranslateType.Prop}/{(GetComponent<Prop>().id)}/{btn.parent.GetSiblingIndex()}/{ETranslateType.PropInteractiveInfo}");
            }
            if (string.IsNullOrEmpty(result))
            {
                result = names[btn.parent.GetSiblingIndex()];
            }
        }
        else
        {
            if (GetComponent<Prop>())
            {
                result = GetComponent<Prop>().GetTranslatedInfo();
            }
        }
        return result;
    }
    public virtual Prop GetProp(Transform btn = null)
    {
        Prop prop;
        if (TryGetComponent<Prop>(out prop))
        {
            return prop;
        }
        return null;
    }

    public void RefreshShowIndicator()
    {
        // The indicator is created once at the object's position plus indicatorOffset and reused
        // afterwards. The settings below are copied on every refresh, so changed flags reach an
        // existing indicator.
        if (bShowIndicator)
        {
            if (indicator)
            {
                indicator.gameObject.SetActive(true);
            }
            else
            {
                indicator = UIManager.Instance.CreateInteractiveIndicator(transform.position + indicatorOffset);
                indicator.interactable = this;
            }
            indicator.bIndicateWhenOffscreen = bIndicateWhenOffscreen;
            indicator.bIndicateWhenOffscreenOnlyFirstTime = bOnlyFirstTime;
            indicator.bRotateIndicatorWhenOffscreen = bRotateIndicatorWhenOffscreen;
            indicator.screenSizeMod = offscreenBoundMod;
        }
        else
        {
            if (indicator)
            {
                indicator.gameObject.SetActive(false);
            }
        }
    }

}
