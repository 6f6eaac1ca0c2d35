/*
 * Builds the tabbed settings page inside the pause panel, where each of five tab buttons switches
 * to one content panel. Init resets the page to the audio panel and rebinds the listeners, and
 * UpdateTab chooses which tabs are visible for a UIPauseStyle. Each Show method first undoes the
 * selection held in _lastBtn and _lastTransform, then activates its own panel, disables its button
 * and recolours its label. This keeps one tab at a time marked as selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPauseSetting : MonoBehaviour
{
    public Button audioBtn;
    public Button graphyBtn;
    public Button gameBtn;
    public Button languageBtn;
    public Button otherBtn;

    public Transform audioPanel;
    public Transform graphyPanel;
    public Transform gamePanel;
    public Transform languagePanel;
    public Transform otherPanel;

    /// <summary>
    /// Label colours, dark for the selected tab and white otherwise; every tab button's label is
    /// read from its child at index 1.
    /// </summary>
    private Color _settingTabLbSelectColor = new Color(25 / 255f, 25 / 255f, 25 / 255f);
    private Color _settingTabLbUnSelectColor = new Color(1, 1, 1);

    /// <summary>
    /// The currently selected tab and its panel. Both are null before the first Show call, and in
    /// that case HideLastContent does nothing.
    /// </summary>
    Button _lastBtn;
    Transform _lastTransform;
    public void Init()
    {
        // Only the audio panel is left active; ShowAudioPanel then resets whichever tab button was
        // selected before.
        audioPanel.gameObject.SetActive(true);
        graphyPanel.gameObject.SetActive(false);
        gamePanel.gameObject.SetActive(false);
        languagePanel.gameObject.SetActive(false);
        otherPanel.gameObject.SetActive(false);
        // Removing before adding keeps one handler per button across repeated Init calls.
        RemoveListener();
        AddListener();
        ShowAudioPanel();
    }

    public void UpdateTab(UIPauseStyle style = UIPauseStyle.Default)
    {
        var audioVisible = true;
        var graphyVisible = true;

        var gameVisible  = true;
        var languageVisible = true;
        var otherVisible  = true;

        switch (style)
        {
            // 战斗界面使用
            case UIPauseStyle.Default:
                // With a TD scene manager present, the Default style hides the "other" tab. A
                // style value not listed in the switch leaves all five tabs visible.
                if (GameManager.Instance.SceneManager_TD != null)
                {
                    otherVisible = false;
                }
                break;
            // 主界面入口设置使用
            case UIPauseStyle.Entrance:
                graphyVisible = false;
                gameVisible = false;
                break;    
        }

        audioBtn.gameObject.SetActive(audioVisible);
        graphyBtn.gameObject.SetActive(graphyVisible);
        gameBtn.gameObject.SetActive(gameVisible);
        languageBtn.gameObject.SetActive(languageVisible);
        otherBtn.gameObject.SetActive(otherVisible);
        
        // 页签变化后; 刷新下一级布局
        LayoutRebuilder.ForceRebuildLayoutImmediate(audioBtn.transform.parent as RectTransform);
    }

    void RemoveListener()
    {
        audioBtn.onClick.RemoveAllListeners();
        graphyBtn.onClick.RemoveAllListeners();
        gameBtn.onClick.RemoveAllListeners();
        languageBtn.onClick.RemoveAllListeners();
        otherBtn.onClick.RemoveAllListeners();
    }

    void AddListener()
    {
        audioBtn.onClick.AddListener(ShowAudioPanel);
        graphyBtn.onClick.AddListener(ShowGraphyPanel);
        gameBtn.onClick.AddListener(ShowGamePanel);
        languageBtn.onClick.AddListener(ShowLanguagePanel);
        otherBtn.onClick.AddListener(ShowOtherPanel);
    }

    /// <summary>
    /// 关闭上次设置面板
    /// </summary>
    private void HideLastContent()
    {
        // Re-enables the previous tab button and resets its label colour, then hides its panel;
        // either step is skipped when nothing has been selected yet.
        if (_lastBtn)
        {
            _lastBtn.interactable = true;
            _lastBtn.transform.GetChild(1).GetComponent<Text>().color = _settingTabLbUnSelectColor;
        }

        if (_lastTransform)
        {
            _lastTransform.gameObject.SetActive(false);
        }
    }

    public void ShowAudioPanel()
    {
        HideLastContent();

        // The panel is activated only when it is not already active in the hierarchy; the button
        // and label updates below always run.
        if (!audioPanel.gameObject.activeInHierarchy)
        {
            audioPanel.gameObject.SetActive(true);
        }

        audioBtn.interactable = false;

        _lastBtn = audioBtn;
        _lastTransform = audioPanel;

        _lastBtn.transform.GetChild(1).GetComponent<Text>().color = _settingTabLbSelectColor;

    }

    public void ShowGraphyPanel()
    {
        HideLastContent();

        if (!graphyPanel.gameObject.activeInHierarchy)
        {
            graphyPanel.gameObject.SetActive(true);
        }

        graphyBtn.interactable = false;

        _lastBtn = graphyBtn;
        _lastTransform = graphyPanel;
        _lastBtn.transform.GetChild(1).GetComponent<Text>().color = _settingTabLbSelectColor;
    }

    public void ShowGamePanel()
    {
        HideLastContent();

        if (!gamePanel.gameObject.activeInHierarchy)
        {
            gamePanel.gameObject.SetActive(true);
        }

        gameBtn.interactable = false;
        
        _lastBtn = gameBtn;
        _lastTransform = gamePanel;
        _lastBtn.transform.GetChild(1).GetComponent<Text>().color = _settingTabLbSelectColor;
    }

    public void ShowLanguagePanel()
    {
        HideLastContent();
        // Here the button is disabled before the panel is activated, the reverse of the other
        // tabs; the end state is the same either way.
        languageBtn.interactable = false;

        if (!languagePanel.gameObject.activeInHierarchy)
            languagePanel.gameObject.SetActive(true);

        _lastBtn = languageBtn;
        _lastTransform = languagePanel;
        _lastBtn.transform.GetChild(1).GetComponent<Text>().color = _settingTabLbSelectColor;
    }

    public void ShowOtherPanel()
    {
        HideLastContent();
        otherBtn.interactable = false;

        if (!otherPanel.gameObject.activeInHierarchy)
            otherPanel.gameObject.SetActive(true);

        _lastBtn = otherBtn;
        _lastTransform = otherPanel;
        _lastBtn.transform.GetChild(1).GetComponent<Text>().color = _settingTabLbSelectColor;
    }
}
