using UnityEngine;
using UnityEngine.UI;
using Xunit;

// B18 battle interactables: PlayerController.Interact(shop) -> Interactable.BeginInteract opens the interactive window
// (UIInteractiveWindowPanel.RefreshPanel lays out one entry per active button, the game pauses); a click on an entry
// -> OnBtnClick -> select animation -> shop.OnInteract(btn). The home-base repair shop gives hearts back; once its
// uses are spent the window closes and the game resumes.
[Collection("Engine")]
public class BattleBInteractTests
{
    [Fact]
    public void RepairShopWindowSellsHeartsUntilItsUsesAreSpent()
    {
        var gm = BattleBFixture.Managers();
        I2.Loc.LocalizationManager.Sources[0].Import_CSV("", "Key,Type,Desc,English\nProp/itr_homebaseRprShop/0/PropInteractiveInfo,Text,,Repair {0} hearts\n");
        BattleBFixture.LocalPlayer();
        new GameObject("BuildManager").AddComponent<BuildManager>();
        BattleBFixture.Battle().currentMission = new FMission();
        var home = BattleBFixture.Prefab("HomeBase");
        home.AddComponent<HPComponent>().bHideSlider = true;
        var hb = home.AddComponent<HomeBaseController>();
        hb.enabled = false;
        home.SetActive(true);
        hb.Heart = 3;
        var um = UIManager.Instance;
        new GameObject("WaveManager").AddComponent<WaveManager>();
        var map = Ui("UIMapPanel");
        Child(map, "TimeText").AddComponent<Text>().gameObject.AddComponent<TimerText>();
        um.UIMapPanel = map.AddComponent<UIMapPanel>();
        um.UICoinPanel = Ui("CoinPanel").AddComponent<UIPanel>();
        var window = Window(out var entry);
        um.UIInteractiveWindowPanel = window;

        var go = BattleBFixture.Prefab("repairShop");
        go.AddComponent<Prop>().id = EPropId.itr_homebaseRprShop;
        var shop = go.AddComponent<HomebaseRepairShop>();
        shop.interactImgs = new();
        shop.MaxInteractNum = 2;
        shop.rcvHeart = 4;
        go.SetActive(true);
        Engine.Step(1);

        PlayerController.Instance.Interact(shop);
        Assert.True(window.bActive);
        Assert.Equal(0f, Time.timeScale);                             // the window pauses the battle
        var content = window.transform.GetChild(2);
        Assert.Equal(3, content.childCount);                           // one entry per button, only the first offered
        Assert.True(content.GetChild(0).gameObject.activeSelf);
        Assert.False(content.GetChild(1).gameObject.activeSelf);
        Assert.Equal("Repair 4 hearts", content.GetChild(0).GetChild(2).GetChild(1).GetComponent<Text>().text);

        content.GetChild(0).GetChild(4).GetComponent<Button>().onClick.Invoke();
        Engine.Step(30);
        Assert.Equal(7, hb.Heart);
        Assert.True(window.bActive);                                   // one use left: the window stays open
        content.GetChild(0).GetChild(4).GetComponent<Button>().onClick.Invoke();
        Engine.Step(30);
        Assert.Equal(10, hb.Heart);                                    // capped at the max hearts
        Assert.False(window.bActive);
        Assert.False(shop.CheckInteractable());
        Engine.Step(30);
        Assert.Equal(1f, Time.timeScale);
    }

    // The interactive window prefab: [0] background, [1] title/Text, [2] content holding the entry template:
    // [0] prop button, [1], [2] name/info texts, [3] free tag, [4] price button/Text, [5], [6].
    static UIInteractiveWindowPanel Window(out GameObject entry)
    {
        var root = BattleBFixture.Prefab("UIInteractiveWindowPanel");
        root.AddComponent<RectTransform>();
        Child(root, "bg");
        Child(Child(root, "title"), "Text").AddComponent<Text>();
        var content = Child(root, "content");
        entry = Child(content, "entry");
        Child(entry, "propBtn").AddComponent<PropBtn>();
        Child(entry, "mask");
        var texts = Child(entry, "texts");
        Child(texts, "name").AddComponent<Text>();
        var info = Child(texts, "info");
        info.AddComponent<Text>();
        info.AddComponent<ScrollableText>();
        Child(entry, "free");
        var price = Child(entry, "price");
        Child(price, "Text").AddComponent<Text>();
        var btn = price.AddComponent<Button>();
        Child(entry, "x5");
        Child(entry, "x6");
        var panel = root.AddComponent<UIInteractiveWindowPanel>();
        panel.bWindowUI = true;
        var t = price.transform;
        btn.onClick.AddListener(() => panel.OnBtnClick(t));   // persistent listener of the prefab (entry clones keep theirs)
        root.SetActive(true);
        return panel;
    }

    static GameObject Ui(string name) => new GameObject(name, typeof(RectTransform));

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
