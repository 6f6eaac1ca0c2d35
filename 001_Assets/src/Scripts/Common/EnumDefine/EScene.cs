// Scenes by name: "Assets/Scenes/Main/" + EScene + ".unity"; GameSceneManager.thisScene parses the active scene name.
public enum EScene
{
    none = 0,
    Entrance,
    camp_default,
    sea_td,
    desert_td,
    snowfield_td,
    swamp_td,
    all,
}
