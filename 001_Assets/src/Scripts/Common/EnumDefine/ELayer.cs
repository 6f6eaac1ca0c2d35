// Unity physics layers by number (the values are gameObject.layer and TGS cell tags). Other layers the code names
// by number: 10 servant, 11 Barrier, 12 enemy, 13 trap, 15 hidden, 18/21 charmed, 19/20 flying enemy, 22 Building, 25 placing.
public enum ELayer
{
    Default = 0,
    Ground = 3,
    Door = 6,
    PlayerInteract = 7,
    Prop = 8,
    Land = 9,
    Snow = 14,
    Item = 16,
    Bridge = 17,
    Platform = 26,
    Torch = 29,
    PatchLand = 30,
    SeaLand = 31,
}

public static class ELayerExtension
{
    public static int AsMask(this ELayer layer) => 1 << (int)layer;
}

// Cell tags of the land grid: the layer of what covers the cell.
public enum ETilemapTag
{
    land = (int)ELayer.Land,
    barrier = 11,
}

public enum ELayerEnum
{
    PlacedBuildingLayer = 25,
}
