using Framework.Language;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// M22 switch language: the settings toggles change I2's language, and Lang reads the terms in it.
[Collection("Engine")]
public class LanguageTests
{
    [Fact]
    public void LanguageToggleSwitchesWhatLangReturns()
    {
        Engine.Reset();
        LocalizationManager.Sources[0].Import_CSV("",
            "Key,Type,Desc,Chinese,English\nUI/Test/Hello,Text,,你好 {0},Hello {0}\nUI/Test/Pair,Text,,{a}和{b},{a} and {b}\n");
        LocalizationManager.CurrentLanguage = "Chinese";

        UILanguageSetting setting = null;
        var toggles = new Toggle[8];
        Engine.Build(() =>
        {
            var go = new GameObject("LanguageSetting");
            for (var i = 0; i < toggles.Length; i++)
            {
                toggles[i] = new GameObject("Toggle" + i).AddComponent<Toggle>();
                toggles[i].transform.SetParent(go.transform);
                new GameObject("Off").transform.SetParent(toggles[i].transform);
                new GameObject("On").transform.SetParent(toggles[i].transform);
            }

            setting = go.AddComponent<UILanguageSetting>();
            for (var i = 0; i < toggles.Length; i++)
                typeof(UILanguageSetting).GetField("languageToggle" + (i + 1)).SetValue(setting, toggles[i]);
        });
        Engine.Step();
        Assert.True(toggles[0].isOn);
        Assert.Equal("你好 7", Lang.TF("UI/Test/Hello", "?", 7));

        toggles[1].isOn = true;

        Assert.Equal("English", LocalizationManager.CurrentLanguage);
        Assert.Equal("Hello 7", Lang.TF("UI/Test/Hello", "?", 7));
        Assert.Equal("x and y", Lang.TD("UI/Test/Pair", null,
            new System.Collections.Generic.Dictionary<string, string> { ["a"] = "x", ["b"] = "y" }));
        Assert.Equal("default text", Lang.T("UI/Test/Missing", "default text"));
        Assert.Equal("UI/Test/Missing", "UI/Test/Missing".T());
    }
}
