/*
 * Turns the Android back key into an escape event and decides what escape does: pause an
 * unfinished mission, or offer to quit the game. Startup subscribes the handler and OnDestroy
 * removes it, so escape does nothing until Startup has run. Register and UnRegister keep a set of
 * GameObject instance IDs, and escape is ignored while any of them is registered.
 */
using Builtin.Common.Framework;
using Framework.Language;
using System.Collections.Generic;
using TEngine;
using UnityEngine;

public class InputManager : SingletonClass<InputManager>, ISingleton
{
    private static int refrenceNum = 0;
    private static List<int> _registerList = new List<int>();
    public static void Register(GameObject go)
    {
        // Null or destroyed objects are skipped.
        if (!go)
            return;
        var key = go.GetInstanceID();
        // Duplicate registrations are ignored, so refrenceNum always equals the list's count.
        if (!_registerList.Contains(key))
        {
            _registerList.Add(key);
            refrenceNum++;
        }
    }
    public static void UnRegister(GameObject go)
    {
        if (!go)
            return;
        var key = go.GetInstanceID();
        if (_registerList.Contains(key))
        {
            _registerList.Remove(key);
            refrenceNum--;
        }
    }

    protected virtual void OnEscapeBtnClick()
    {
        // Escape is ignored while a guide is running.
        if (GameManager.Instance && GameManager.Instance.IsGuiding())
            return;
        if (GameManager.Instance && refrenceNum == 0)
        {
            if (GameManager.Instance.SceneManager_TD &&
                !GameManager.Instance.SceneManager_TD.currentMission.bPassed && !GameManager.Instance.loading)
            {
                UIManager.Instance.PausePanel.Pause();
            }
            else if ((GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission.bPassed) ||
                     GameManager.Instance.SceneManager_CMP)
            {
                // If the agent hub reports true, the exit dialog is left to it and nothing else
                // happens here.
                if (CoreKit.Agent.AgentHub.Instance.callCanShowExitDialog())
                    return;

                // The dialog texts are localized keys with Chinese fallbacks. Only confirm quits
                // the game; cancel does nothing.
                DialogController.instance.ShowDialog(Lang.T("UI/Tip/ExitTitle", "退出确认"), Lang.T("UI/Tip/ExitContent", "是否退出游戏？"), Lang.T("Common/Exit", "退出"),
                    Lang.T("Common/Cancel", "取消"), cancelAction: () => { },
                    confirmAction: () =>
                    {
                        Application.Quit();
                    });
            }
        }
    }

    public void Startup()
    {
        GameEvent.AddEventListener(EventIds.event_inputEscape, OnEscapeBtnClick);

        var test = DialogController.instance;
    }

    public void OnCreate(object createParam)
    {
    }

    public void OnDestroy()
    {
        GameEvent.RemoveEventListener(EventIds.event_inputEscape, OnEscapeBtnClick);
    }

    public void OnUpdate()
    {
        // 按下Android返回键触发
        if (Input.GetKeyDown(KeyCode.Escape) && Application.platform == RuntimePlatform.Android)
        {
            GameEvent.Send(EventIds.event_inputEscape);
        }
        // Home key presses raise event_inputHome; this class does not listen for that event.
        if (Application.platform == RuntimePlatform.Android)
            //按下Home键
            if (Input.GetKeyDown(KeyCode.Home) &&
                Application.platform == RuntimePlatform.Android)
            {
                GameEvent.Send(EventIds.event_inputHome);
            }
    }
}
