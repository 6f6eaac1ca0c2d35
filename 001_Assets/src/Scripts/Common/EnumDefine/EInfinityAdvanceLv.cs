/// <summary>
/// Values are implicit, so each LvN equals N, from Lv0 to Lv11.
/// </summary>
public enum EInfinityAdvanceLv
{
    Lv0,
    Lv1,
    Lv2,
    Lv3,
    Lv4,
    Lv5,
    Lv6,

    Lv7,
    Lv8,
    Lv9,
    Lv10,
    Lv11,
}
