/*
 * Runs a three-step tutorial when the homebase repair shop is opened. Opening the shop starts the
 * inherited detection loop for one second. If the trigger requirements pass in that window,
 * EventProgression dims the screen, shows the info board and steps through three localized texts.
 * Each step waits half a second and then for a mouse click before it moves the board and
 * highlight. The player cannot close UI panels while it runs, and the final block restores the
 * board, background, highlight and that flag.
 */
using MEC;
using System.Collections.Generic;

public class HomebaseRprTutorial : InteractEvent
{
    public override void AssignEventTrigger()
    {
        HomebaseRepairShop.OnBeginInteract += OnOpenHomebaseRpr;
    }

    public override void UnassignEventTrigger()
    {
        HomebaseRepairShop.OnBeginInteract -= OnOpenHomebaseRpr;
    }

    private void OnOpenHomebaseRpr()
    {
        TryBeginDetecting();
        // 修一修最多1sec，之後結束
        UpdateEx.DelayRun(1, EndDetecting);
    }

    public override IEnumerator<float> EventProgression()
    {
        var infoBoard = InteractEventManager.Instance.infoBoard;
        InteractEventManager.Instance.blackBackground.gameObject.SetActive(true);
        infoBoard.gameObject.SetActive(true);
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(false);
        InteractEventManager.Instance.SetInfoBoardPos(0.5f, 0.35f);
        PlayerController.Instance.canCloseUIPanel = false;
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        yield return Timing.WaitForSeconds(0.5f);
        yield return Timing.WaitUntilTrue(OnMouseClick);
        InteractEventManager.Instance.SetInfoBoardPos(0.3f, 0.3f);
        InteractEventManager.Instance.SetHighLightAbsoluteRect(-100, -190, 180, 220);
        InteractEventManager.Instance.SetHighLightRelativePivot(0.5f, 0.95f);
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        yield return Timing.WaitForSeconds(0.5f);
        yield return Timing.WaitUntilTrue(OnMouseClick);
        InteractEventManager.Instance.SetInfoBoardPos(0.7f, 0.3f);
        // The highlight rectangle mirrors the previous one on the x axis, from -100 to 100, and
        // keeps its size. The pivot set before step two still applies here.
        InteractEventManager.Instance.SetHighLightAbsoluteRect(100, -190, 180, 220);
        InteractEventManager.Instance.SetInfoBoardText(GetText(2));
        yield return Timing.WaitForSeconds(0.5f);
        yield return Timing.WaitUntilTrue(OnMouseClick);

        PlayerController.Instance.canCloseUIPanel = true;
        InteractEventManager.Instance.blackBackground.gameObject.SetActive(false);
        InteractEventManager.Instance.ResetInfoBoardPos();
        InteractEventManager.Instance.DisableHighLight();
        infoBoard.GetComponent<InfoBoardController>().SetAutoHideByIndiePanel(true);
        infoBoard.gameObject.SetActive(false);

    }
}
