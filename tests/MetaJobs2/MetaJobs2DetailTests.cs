using System.Reflection;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// M25 detail pop-ups: a long press on an icon that has a detail config shows its name and info beside it until the
// finger lifts; a short press, or an icon without a config, shows nothing.
[Collection("Engine")]
public class MetaJobs2DetailTests
{
    static GameObject Ui(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    static DetailView ViewPrefab()
    {
        var root = Engine.Prefab("DetailView");
        root.AddComponent<RectTransform>();
        var frame = Ui("frame", root.transform).transform;
        root.AddComponent<Button>();
        var view = root.AddComponent<DetailView>();
        foreach (var f in typeof(DetailView).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (f.FieldType == typeof(RectTransform)) f.SetValue(view, Ui(f.Name, frame).GetComponent<RectTransform>());
            else if (f.FieldType == typeof(Text)) f.SetValue(view, Ui(f.Name, frame).AddComponent<Text>());
        return view;
    }

    static Image Icon(Transform canvas, string sprite)
    {
        var icon = Ui(sprite, canvas).AddComponent<Image>();
        icon.sprite = (Sprite)Engine.Placeholder(typeof(Sprite), sprite);
        return icon;
    }

    static void Press(GameObject target, int frames)
    {
        var touch = new Gesture { fingerIndex = 0, pickedUIElement = target };
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchStart, touch);
        for (var i = 0; i < frames; i++)
        {
            Engine.Step();
            EasyTouch.Raise(EasyTouch.EvtType.On_TouchDown, touch);
        }
        Engine.Step();
    }

    static void Lift(GameObject target)
    {
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchUp, new Gesture { fingerIndex = 0, pickedUIElement = target });
        Engine.Step();
    }

    [Fact]
    public void LongPressOnAConfiguredIconShowsItsDetailUntilTheFingerLifts()
    {
        MetaJobs2Fixture.Managers();
        new GameObject("BuildManager").AddComponent<BuildManager>();
        new GameObject("PlayerController").AddComponent<PlayerController>();
        var canvas = new GameObject("UICanvas", typeof(RectTransform)).AddComponent<Canvas>();
        var controller = new GameObject("DetailController").AddComponent<DetailController>();
        (controller.uiCanvas, controller.detailViewPrefab) = (canvas, ViewPrefab());
        DetailAssetConfigClass.instance.configs["icon_archer"] = new LPAssetExt { key = "icon_archer", id = "archer" };
        var archer = Icon(canvas.transform, "icon_archer");
        var unknown = Icon(canvas.transform, "icon_unknown");
        Engine.Step();

        Press(archer.gameObject, 10); // a tap, not a long press
        Assert.False(DetailController.IsShowDetail());
        Lift(archer.gameObject);

        Press(archer.gameObject, 40);
        Assert.True(DetailController.IsShowDetail());
        var view = controller.detailViews[0];
        Assert.Equal(DetailUtils.Name("archer"), view.layoutTitleTxt.text);
        Assert.NotEmpty(view.layoutTitleTxt.text);
        Assert.Equal(DetailUtils.Info("archer"), view.layoutInfoTxt.text);
        Lift(archer.gameObject);
        Assert.False(DetailController.IsShowDetail());

        Press(unknown.gameObject, 40);
        Assert.False(DetailController.IsShowDetail());
        Assert.True(controller.lastDetail.nothingToShow);
    }
}
