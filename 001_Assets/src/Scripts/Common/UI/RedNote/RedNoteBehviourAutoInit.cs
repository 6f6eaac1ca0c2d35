/// 场景里预先配置好类型和参数的红点：RedNoteMgr 启动后（或已启动时立即）按配置登记
public class RedNoteBehviourAutoInit : RedNoteBehaviour
{
    private void Awake()
    {
        RedNoteMgr.instance.AddAutoList(this);
    }

    public void Init()
    {
        // Reuses the type and parameters set in the inspector, so calling Init again only
        // re-registers.
        SetNotifyType(notifyType, idParamList.ToArray());
    }
}
