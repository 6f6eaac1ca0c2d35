/*
 * Shows camp buttons once the prologue is passed. Awake hides the daily-reward and backpack
 * widgets and listens for Events.ProloguePassed, whose handler reveals the backpack and then
 * decides on the daily reward. That decision reads the "DailyCheckIn" server table. It stays
 * hidden during a cutscene or when nothing is left to claim, and otherwise sends a time-refresh
 * request for the first unclaimed entry before showing the widget.
 */
using System.Linq;
using Framework.UIKit;
using UniRx;

public class UICampWindows : BaseMonoBehaviour
{
    public UIInteractable dailyReward;
    public UIInteractable backpack;
    
    Builtin.Common.Framework.EventGroup _group;
    
    void Awake()
    {
        _group = new();

        dailyReward.gameObject.SetActive(false);
        backpack.gameObject.SetActive(false);
        _group.AddListener<Events.ProloguePassed>(OnProloguePassed);
    }

    void OnDestroy()
    {
        _group.Dispose();
    }

    void OnProloguePassed(Events.ProloguePassed e)
    {
        backpack.gameObject.SetActive(true);
        ShowDailyReward();
    }

    void ShowDailyReward()
    {
        if (CutsceneManager.Instance.bOnCutscene)
        {
            return;
        }
        var configs = ServerDataTable.GetConfigs("DailyCheckIn");
        // An empty table also counts as all claimed here, so the widget stays hidden.
        if (configs.All(t => t.IsClaimed()))
        {
            return;
        }
        // Only the first unclaimed entry is handled; both branches inside the loop break after it.
        foreach (var t in configs)
        {
            if (!t.IsClaimed())
            {
                if (t.trigger.e is not EDailyCheckIn enumType)
                    break;

                var _ = SdkManager
                    .TimeRefresh(new ItemOperateRequest("dailyCheckIn"), enumType)
                    .Subscribe(result =>
                    {
                       if (t.IsClaimable())
                       {
                           dailyReward.SetActive(true);
                       }
                    });
                break;
            }
        }
        dailyReward.gameObject.SetActive(true);
    }
}
