// Card rarity; PropManager.GetRarity indexes rarity weight lists with it (count = number of rarities).
public enum ERarity
{
    common = 0,
    rare = 1,
    legend = 2,
}

public enum EPropRarity
{
    common = 0,
    rare = 1,
    legend = 2,
    count = 3,
}

// Unit properties shown and upgraded in the train camp.
public enum EProperty
{
    hp,
    dmg,
    atkSpd,
    def,
    heal,
    range,
    mdef,
}
