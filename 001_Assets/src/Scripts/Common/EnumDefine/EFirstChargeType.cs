/// <summary>
/// Tiers 1–6 ascend by token amount; no member has 0, so default is unnamed.
/// </summary>
public enum EFirstChargeType
{
    none = -1,
    token_5 = 1,
    token_10 = 2,
    token_20 = 3,
    token_50 = 4,
    token_100 = 5,
    token_500 = 6,
}
