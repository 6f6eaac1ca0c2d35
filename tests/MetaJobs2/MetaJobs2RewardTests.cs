using System.Collections.Generic;
using System.Reflection;
using Framework.Resource;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

// M19 reward display: rewards that arrive while the pop-up is held back (a cutscene plays) wait and are shown when it
// is released; the pop-up ignores a close right after showing, then closes and runs its callback once.
[Collection("Engine")]
public class MetaJobs2RewardTests
{
    static GameObject Ui(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    static UIItemDisplayPanel Popup()
    {
        var root = new GameObject("UIItemDisplayPanel", typeof(RectTransform));
        root.SetActive(false);
        var itemPanel = Ui("items", root.transform);
        Ui("particle", root.transform).AddComponent<Coffee.UIExtensions.UIParticle>();
        var cell = Ui("item", root.transform);
        cell.AddComponent<Button>();
        var item = cell.AddComponent<ObjectItem>();
        (item.bg, item.icon, item.mask, item.frame) = (Ui("bg", cell.transform).AddComponent<Image>(),
            Ui("icon", cell.transform).AddComponent<Image>(), Ui("mask", cell.transform).AddComponent<Image>(),
            Ui("frame", cell.transform).AddComponent<Image>());
        (item.skinSign, item.edgeLight) = (Ui("skin", cell.transform).AddComponent<Image>(), Ui("edge", cell.transform).AddComponent<Image>());
        (item.number, item.label, item.ownedText) = (Ui("num", cell.transform).AddComponent<Text>(),
            Ui("label", cell.transform).AddComponent<Text>(), Ui("owned", cell.transform).AddComponent<Text>());
        foreach (var f in typeof(ObjectItem).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (f.FieldType == typeof(Reference<Sprite>)) // sprites the prefab points at
                f.SetValue(item, new Reference<Sprite> { path = new ReferencePath { path = "Assets/Art/UI/" + f.Name + ".png" } });
        var panel = root.AddComponent<UIItemDisplayPanel>();
        (panel.prefabsObjectItem, panel.itemPanel) = (item, itemPanel.GetComponent<RectTransform>());
        root.SetActive(true);
        panel.gameObject.SetActive(false);
        return panel;
    }

    [Fact]
    public void HeldRewardsAreShownOnReleaseAndThePopupClosesOnlyAfterItsWait()
    {
        MetaJobs2Fixture.Managers();
        MetaJobs2AudioTests.Audio(new AudioMixer());
        var panel = Popup();
        panel.hideReward = true;
        var closed = 0;

        panel.SetActive(true, new Dictionary<object, int> { [ETeamSkin.warMaster_ii] = 1 });
        panel.OnConfirm = () => closed++;
        Assert.False(panel.gameObject.activeSelf);

        panel.hideReward = false;
        Assert.True(panel.bActive);
        var shown = panel.itemPanel.GetComponentsInChildren<ObjectItem>();
        Assert.Single(shown);
        Assert.Equal(ETeamSkin.warMaster_ii, shown[0].target);
        Assert.Equal("1", shown[0].number.text);
        Assert.True(shown[0].skinSign.gameObject.activeSelf);

        panel.ClosePanel(); // too soon after showing
        Assert.True(panel.bActive);
        Engine.Step(40);
        panel.ClosePanel();
        Assert.False(panel.bActive);
        Assert.Equal(1, closed);
    }
}
