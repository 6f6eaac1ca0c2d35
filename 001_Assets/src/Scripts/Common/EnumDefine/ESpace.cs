// Footprint of a building in grid cells (width x height); l .. rrrL are an L of three cells turned 0..3 times.
public enum ESpace
{
    none = 0,
    oneOne,
    oneTwo,
    twoOne,
    oneThree,
    threeOne,
    twoTwo,
    threeTwo,
    threeThree,
    fourThree,
    fourFour,
    fiveThree,
    fiveFour,
    sixThree,
    nineThree,
    nineSix,
    l,
    rL,
    rrL,
    rrrL,
}
