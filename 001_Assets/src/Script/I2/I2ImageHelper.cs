/*
 * Swaps the required Image's sprite to match the current language whenever a localization event
 * fires, from Awake until OnDestroy. It uses the entry for the current language, falls back to the
 * "English" entry, and otherwise logs an error and keeps the old sprite.
 */
using System.Collections.Generic;
using Builtin.Log;
using Framework.Resource;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class I2ImageHelper : BaseMonoBehaviour {
    [SerializeField] private Dictionary<string, Reference<Sprite>> sprites;

    private Image _image;

    private Image image {
        get {
            if (_image == null) {
                _image = GetComponent<Image>();
            }

            return _image;
        }
    }

    private void Awake() {
        LocalizationManager.OnLocalizeEvent += OnLocalizeCallback;
    }

    private void OnDestroy() {
        LocalizationManager.OnLocalizeEvent -= OnLocalizeCallback;
    }

    public void OnLocalizeCallback() {
        if (sprites.TryGetValue(LocalizationManager.CurrentLanguage, out var reference)) {
            image.sprite = reference.Get();
            return;
        }

        if (sprites.TryGetValue(en, out reference)) {
            image.sprite = reference.Get();
            return;
        }

        Debugger.Error("No sprite found for language: " + LocalizationManager.CurrentLanguage);
    }

    private string en = "English";
}
