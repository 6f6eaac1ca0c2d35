using UnityEngine;
using UnityEngine.UI;
using Xunit;

// M12 confirm and retry pop-ups: DialogController spawns the dialog prefab on its canvas; a retry dialog can only be
// left through its retry button, which runs the retry once.
[Collection("Engine")]
public class MetaJobs2DialogTests
{
    static DialogView DialogPrefab()
    {
        var root = Engine.Prefab("DialogView");
        T Part<T>(string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform)); // UI parts are laid out by RectTransform
            go.transform.SetParent(root.transform, false);
            return go.AddComponent<T>();
        }
        var bg = Part<Button>("bg");
        var title = Part<Text>("title");
        var close = Part<Button>("close");
        var info = Part<Text>("info");
        var confirm = Part<Button>("confirm");
        var confirmText = Part<Text>("confirmText");
        var cancel = Part<Button>("cancel");
        var cancelText = Part<Text>("cancelText");
        var view = root.AddComponent<DialogView>();
        (view.bgBtn, view.topTitleTxt, view.titleCloseBtn, view.bottomInfoTxt) = (bg, title, close, info);
        (view.layoutConfirmBtn, view.confirmText, view.layoutCancelBtn, view.cancelText) = (confirm, confirmText, cancel, cancelText);
        Engine.RegisterAsset("Assets/Prefabs/UI/Component/DialogView.prefab", root);
        return view;
    }

    [Fact]
    public void RetryDialogIgnoresCloseAndRunsTheRetryOnceOnConfirm()
    {
        MetaJobs2Fixture.Managers();
        DialogPrefab();
        var retries = 0;

        DialogController.ShowRetryDialog("server down", () => retries++);
        var view = Object.FindObjectOfType<DialogView>();
        Assert.NotNull(view);
        Assert.True(view.bActive);
        Assert.Equal("server down", view.bottomInfoTxt.text);
        Assert.False(view.titleCloseBtn.gameObject.activeSelf);
        Assert.False(view.layoutCancelBtn.gameObject.activeSelf);
        Assert.True(view.layoutConfirmBtn.gameObject.activeSelf);

        view.bgBtn.onClick.Invoke(); // a tap beside the dialog does not dismiss a retry
        Assert.True(view.bActive);
        view.layoutConfirmBtn.onClick.Invoke();
        Assert.Equal(1, retries);
        Assert.False(view.bActive);

        var cancelled = 0;
        DialogController.instance.ShowDialog("t", "sure?", "ok", "no", cancelAction: () => cancelled++);
        Assert.Same(view, Object.FindObjectOfType<DialogView>()); // the same view is reused
        Assert.True(view.layoutCancelBtn.gameObject.activeSelf);
        view.layoutCancelBtn.onClick.Invoke();
        view.layoutConfirmBtn.onClick.Invoke(); // the retry is not run again
        Assert.Equal((1, 1), (retries, cancelled));
    }
}
