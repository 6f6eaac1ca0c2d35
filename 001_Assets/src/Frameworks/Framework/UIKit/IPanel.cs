namespace Framework.UIKit
{
    /// <summary>
    /// 可被 UIManager 管理的面板 (UIPanel, UIView): 激活, 关闭, 是否抢占焦点
    /// </summary>
    public interface IPanel
    {
        bool bFocus { get; set; }
        void OnActivate(params object[] objs);
        void OnDeactivate(params object[] objs);
        void Close();
    }
}

/// <summary>面板顶栏的状态: 主面板 / 子面板</summary>
public enum PanelStatus
{
    MainPanel,
    SubPanel,
}

/// <summary>UIManager.uiPanelDict 的键: 引导高亮要找的面板</summary>
public enum UiPanelId
{
    none,
    missionHubAllTeamsPanel,
}
