/*
 * Tutorial that points at the boss indicator once a tower-defense game starts. It stops detecting
 * when the game ends, whether the game was passed or lost.
 */
using System.Collections.Generic;
using MEC;

public class BossIndicatorTuto : InteractEvent
{
    public override void AssignEventTrigger()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnGameStart += TryBeginDetecting;
            GameManager.Instance.SceneManager_TD.OnGameOver += OnGameOver;
        }
    }

    public override void UnassignEventTrigger()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnGameStart -= TryBeginDetecting;
            GameManager.Instance.SceneManager_TD.OnGameOver -= OnGameOver;
        }
    }

    private void OnGameOver(bool pass)
    {
        EndDetecting();
    }

    public override IEnumerator<float> EventProgression()
    {
        var hand = InteractEventManager.Instance.handIndicator;
        hand.gameObject.SetActive(true);

        // 设置指针和目标矩形
        hand.SetRectTarget(WaveInfo.BossIndicatorRect);
        hand.SwitchToPointer();

        var infoBoard = InteractEventManager.Instance.infoBoard;
        infoBoard.gameObject.SetActive(true);
        InteractEventManager.Instance.SetInfoBoardPos(0.75f, 0.7f);
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        SetLocalTime();

        // Runs once per frame until the detail panel opens or 20 seconds have passed since
        // SetLocalTime. The hand and the board are shown only while the boss indicator is visible.
        while (!WaveInfo.ShowDetailPanel)
        {
            if (AfterLastSetLocalTime(20))
                break;
            infoBoard.gameObject.SetActive(WaveInfo.ShowBossIndicator);
            hand.gameObject.SetActive(WaveInfo.ShowBossIndicator);
            yield return 0;
        }

        //恢复原状
        InteractEventManager.Instance.ResetInfoBoardPos();
        infoBoard.gameObject.SetActive(false);
        hand.SetRectTarget(null);
        hand.gameObject.SetActive(false);
    }
}
