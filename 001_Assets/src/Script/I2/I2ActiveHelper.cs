/*
 * Shows or hides its GameObject per language: on each localization event it applies the flag
 * stored for the current language, or logs an error and leaves the state unchanged.
 */
using System.Collections.Generic;
using Builtin.Log;
using I2.Loc;
using UnityEngine;

public class I2ActiveHelper : BaseMonoBehaviour {
    [SerializeField] private Dictionary<string, bool> activeMap;

    void Awake() {
        LocalizationManager.OnLocalizeEvent += OnLocalizeCallback;
    }

    void OnDestroy() {
        LocalizationManager.OnLocalizeEvent -= OnLocalizeCallback;
    }

    public void OnLocalizeCallback() {
        if (activeMap.TryGetValue(LocalizationManager.CurrentLanguage, out var active)) {
            gameObject.SetActive(active);
        } else {
            Debugger.Error("No active value found for language: " + LocalizationManager.CurrentLanguage);
        }
    }
}
