/*
 * Drives the language settings panel. Eight toggles map by position to the eight names in
 * _allLanguages, and the one matching I2's LocalizationManager.CurrentLanguage starts on. When a
 * toggle turns on, ChangeLanguage switches I2, and also a second LocalizationManager when it has
 * the same language, then clears DetailUtils. Refresh then swaps each toggle's off and on child
 * objects to match isOn. The change is announced through GameEvent from I2's OnLocalizeEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TEngine;
using Framework.Language;

public class UILanguageSetting : MonoBehaviour
{
    static Builtin.Common.Framework.EventGroup _eventGroup = new Builtin.Common.Framework.EventGroup();
    /// <summary>
    /// Order matters: index 0 belongs to languageToggle1 and index 7 to languageToggle8. The
    /// strings must match the language names in I2, or HasLanguage rejects them.
    /// </summary>
    private List<string> _allLanguages = new List<string>
    {
        "Chinese",
        "English",
        "Russian",
        "Portuguese",
        "Spanish",
        "Japanese",
        "Chinese (Traditional)",
        "Korean"
    };
    
    public ToggleGroup languageGroup;
    public Toggle languageToggle1;
    public Toggle languageToggle2;
    public Toggle languageToggle3;
    public Toggle languageToggle4;
    public Toggle languageToggle5;
    public Toggle languageToggle6;
    public Toggle languageToggle7;
    public Toggle languageToggle8;

    void Start()
    {
        // This is an exact string comparison, so if the current language is not in the list, every
        // toggle starts off.
        languageToggle1.isOn = LocalizationManager.CurrentLanguage == _allLanguages[0];
        languageToggle2.isOn = LocalizationManager.CurrentLanguage == _allLanguages[1];
        languageToggle3.isOn = LocalizationManager.CurrentLanguage == _allLanguages[2];
        languageToggle4.isOn = LocalizationManager.CurrentLanguage == _allLanguages[3];
        languageToggle5.isOn = LocalizationManager.CurrentLanguage == _allLanguages[4];
        languageToggle6.isOn = LocalizationManager.CurrentLanguage == _allLanguages[5];
        languageToggle7.isOn = LocalizationManager.CurrentLanguage == _allLanguages[6];
        languageToggle8.isOn = LocalizationManager.CurrentLanguage == _allLanguages[7];
        // The listeners are added after the initial isOn values, so startup does not switch the
        // language.
        languageToggle1.onValueChanged.AddListener(OnLanguageChange);
        languageToggle2.onValueChanged.AddListener(OnLanguageChange);
        languageToggle3.onValueChanged.AddListener(OnLanguageChange);
        languageToggle4.onValueChanged.AddListener(OnLanguageChange);
        languageToggle5.onValueChanged.AddListener(OnLanguageChange);
        languageToggle6.onValueChanged.AddListener(OnLanguageChange);
        languageToggle7.onValueChanged.AddListener(OnLanguageChange);
        languageToggle8.onValueChanged.AddListener(OnLanguageChange);
        Refresh();
    }

    private void OnLanguageChange(bool on)
    {
        if (on)
        {
            // The on check skips the off event from the deselected toggle. Each toggle found on
            // has its language applied in turn, so the last one wins.
            if (languageToggle1.isOn)
            {
                ChangeLanguage(_allLanguages[0]);
            }
            if (languageToggle2.isOn)
            {
                ChangeLanguage(_allLanguages[1]);
            }
            if (languageToggle3.isOn)
            {
                ChangeLanguage(_allLanguages[2]);
            }
            if (languageToggle4.isOn)
            {
                ChangeLanguage(_allLanguages[3]);
            }
            if (languageToggle5.isOn)
            {
                ChangeLanguage(_allLanguages[4]);
            }
            if (languageToggle6.isOn)
            {
                ChangeLanguage(_allLanguages[5]);
            }
            if (languageToggle7.isOn)
            {
                ChangeLanguage(_allLanguages[6]);
            }
            if (languageToggle8.isOn)
            {
                ChangeLanguage(_allLanguages[7]);
            }
            Refresh();
        }
    }

    private void Refresh()
    {
        // Passes each toggle's own isOn, so this only updates the on/off children and never
        // changes the selection.
        HandleToggleStatus(languageToggle1, languageToggle1.isOn);
        HandleToggleStatus(languageToggle2, languageToggle2.isOn);
        HandleToggleStatus(languageToggle3, languageToggle3.isOn);
        HandleToggleStatus(languageToggle4, languageToggle4.isOn);
        HandleToggleStatus(languageToggle5, languageToggle5.isOn);
        HandleToggleStatus(languageToggle6, languageToggle6.isOn);
        HandleToggleStatus(languageToggle7, languageToggle7.isOn);
        HandleToggleStatus(languageToggle8, languageToggle8.isOn);
    }

    private void ChangeLanguage(string languageName)
    {
        // An unknown name leaves every setting unchanged.
        if (LocalizationManager.HasLanguage(languageName))
        {
            // Removing before adding keeps exactly one subscription, however often the language
            // changes.
            LocalizationManager.OnLocalizeEvent -= SendChangeLanguageEvent;
            LocalizationManager.OnLocalizeEvent += SendChangeLanguageEvent;
            LocalizationManager.CurrentLanguage = languageName;
            // The second manager switches only when it also has this language; otherwise it keeps
            // its previous one.
            if (BraroNia.Services.Utils.I2.Loc.LocalizationManager.HasLanguage(languageName))
            {
                BraroNia.Services.Utils.I2.Loc.LocalizationManager.CurrentLanguage = languageName;
            }
            DetailUtils.Clear();
        }
    }

    private void SendChangeLanguageEvent()
    {
        GameEvent.Send(EventIds.event_changeLanguage);
    }

    /// <summary>
    /// Child 0 is the off look and child 1 the on look, so each toggle needs both.
    /// </summary>
    private void HandleToggleStatus(Toggle toggle, bool on)
    {
        if (toggle)
        {
            toggle.isOn = on;
            GameObject offObj = toggle.transform.GetChild(0).gameObject;
            GameObject onObj = toggle.transform.GetChild(1).gameObject;
            offObj.SetActive(!on);
            onObj.SetActive(on);
        }
    }
    
    private void OnDestroy()
    {
    }
   
}
