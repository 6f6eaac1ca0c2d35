/*
 * Lists distribution channels with explicit numbers, so each member's value stays fixed when
 * members are added or moved; DefaultTag on a member attaches base channel tags to it.
 */
namespace CoreKit.Config
{
    /// <summary>
    /// 渠道类型
    /// </summary>
    public enum ChannelType
    {
        None = 0,

        [DefaultTag(BaseChannelTag.International)]
        IOS = 100,

        IOSVn = 101,

        [DefaultTag(BaseChannelTag.International)]
        GooglePlay = 200,

        PingXX = 300,
        KuaiShou = 700,
        BiliBili = 800,
        SamSung = 1000,
        Gourd = 1100,

        [DefaultTag(BaseChannelTag.Polymerize)]
        ShangYou = 1200,

        Game4399 = 1300,
        Steam = 1400,
        LianYun233 = 1500,
        XiaoMi = 1700,
        Uc = 1800,
        HeZi4399 = 1900,
    }
}
