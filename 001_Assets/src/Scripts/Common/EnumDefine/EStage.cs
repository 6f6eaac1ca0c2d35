// Stage of a scene: the part of the scene name before the first '_' (GameSceneManager.thisStage).
public enum EStage
{
    all = -1,
    none = 0,
    sea,
    desert,
    snowfield,
    swamp,
}
