/*
 * Check-in reward that, once claimed locally, reports the claim to the SDK; a failed response
 * opens a lost-connection dialog whose retry resends the same request.
 */
using Services.Core;
using UniRx;

public class DailyCheckInReward : RewardModel<EDailyCheckIn>
{
    public int count;
    public override void OnClaimed()
    {
        base.OnClaimed();
        SendRequest();
    }

    private void SendRequest()
    {
        SdkManager.DailyCheckInComplete(new ItemOperateRequest("dailyCheckIn"), data).Subscribe(result =>
        {
            if(!result.IsOk())
                DialogController.ShowLostConnectRetryDialog(SendRequest);
        });
    }
}
