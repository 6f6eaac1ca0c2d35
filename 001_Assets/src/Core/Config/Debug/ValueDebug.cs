using Builtin.Common;
using UnityEngine;

public class ValueDebug : DebugConstants<ValueDebug>
{
    /// <summary>
    /// 测试场景怪物数量
    /// </summary>
    public static int testSceneEnemyCount = 1;

    /// <summary>
    /// 记录Despawn时gameobject是否为deactiveSelf状态
    /// </summary>
    public static bool logDespawnDeactiveSelf = false;

    /// <summary>
    /// 关卡开发有Retry状态，开启会进行Retry次数判定
    /// </summary>
    public static bool randomRetry = false;

    /// <summary>
    /// 开启读写同步
    /// </summary>
    public static bool baseMonoSync = true;

    /// <summary>
    /// 开启mono字段读写同步的调试(UI显示，转圈菊花)
    /// </summary>
    public static bool monoSyncDebug = false;
    
    /// <summary>
    /// 开启mono字典字段读写同步的调试(UI显示，转圈菊花)
    /// </summary>
    public static bool monoDictSyncDebug = false;

    /// <summary>
    /// 屏蔽过场动画
    /// </summary>
    public static bool blockCutscene = false;

    /// <summary>
    /// 成就界面小色图
    /// </summary>
    public static bool achievementTinyColor = false;
    
    /// <summary>
    /// 成就界面小色图动画调试（控制动画是否显示）
    /// </summary>
    public static bool achievementAnimationDebug = false;
    
    /// <summary>
    /// 存档日志调试
    /// </summary>
    public static bool saveLogDebug = false;

    /// <summary>
    /// 任务预览调试
    /// </summary>
    public static bool missionPreselect = false;
    
    /// <summary>
    /// 陀螺仪灵敏度
    /// </summary>
    public static float gyroSensitivity = 50;

    /// <summary>
    /// 陀螺仪调试模式(发射按钮显示陀螺仪数值)
    /// </summary>
    public static bool showGyroDebug = false;

    /// <summary>
    /// 领取失败邮件默认尝试次数
    /// </summary>
    public static int mailDefaultTryCount = 3;

    /// <summary>
    /// 邮件信息刷新时间(s)
    /// </summary>
    public static float mailFetchInterval = 10;

    /// <summary>
    /// 全部领取超时时间(s)
    /// </summary>
    public static float mailAcceptAttachmentsTimeout = 30;

    /// <summary>
    /// 统一限制每个请求的时间(s)
    /// </summary>
    public static float requestThrottle = 0.5f;
    
    /// <summary>
    /// 单位存档时间(s)
    /// </summary>
    public static float saveThrottle = 1;
    
    /// <summary>
    /// 背包允许显示数量为0的物品
    /// </summary>
    public static bool backpackAllowShowZero = false;
    
    /// <summary>
    /// 是否是联网模式
    /// </summary>
    public static bool clientServer = true;
    
    /// <summary>
    /// 是否使用多线程
    /// </summary>
    public static bool useMultithreading = true;
    
    /// <summary>
    /// 是否把数据同步到服务器
    /// </summary>
    public static bool syncToServer = true;
    
    /// <summary>
    /// 调试邮件系统
    /// </summary>
    public static bool mailLog = false;
    
    /// <summary>
    /// 调试礼品码
    /// </summary>
    public static bool giftCodeLog = false;
    
    /// <summary>
    /// 调试充值
    /// </summary>
    public static bool paymentLog = false;
    
    /// <summary>
    /// 允许快存
    /// </summary>
    public static bool kvsaveEarlyLog = true;
    
    /// <summary>
    /// 强更跳过
    /// </summary>
    public static bool canSkipForceUpdate = true;

    static ValueDebug()
    {
        DebugConstants<ValueDebug>.Initialization();
    }
}
