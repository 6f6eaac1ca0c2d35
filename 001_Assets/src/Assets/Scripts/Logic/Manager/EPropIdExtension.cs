/// <summary>
/// EPropId 的便捷写法，转给 PropManager
/// </summary>
public static class EPropIdExtension
{
    /// <summary>
    /// Each extension here forwards its id unchanged to the PropManager static of the same name, so
    /// results for unknown ids are whatever PropManager returns.
    /// </summary>
    public static Prop GetProp(this EPropId id) => PropManager.GetProp(id);
    public static bool IsItem(this EPropId id) => PropManager.IsItem(id);
    public static bool IsMisc(this EPropId id) => PropManager.IsMisc(id);
    public static bool IsAssemblyItem(this EPropId id) => PropManager.IsAssemblyItem(id);
    public static bool IsInstallationItem(this EPropId id) => PropManager.IsInstallationItem(id);
    public static bool IsPlaceInItem(this EPropId id) => PropManager.IsPlaceInItem(id);
    public static bool IsPlaceOutItem(this EPropId id) => PropManager.IsPlaceOutItem(id);
    public static bool IsChestItem(this EPropId id) => PropManager.IsChestItem(id);
    public static bool IsNeutralBuilding(this EPropId id) => PropManager.IsNeutralBuilding(id);
    /// <summary>
    /// The receiver is passed as the first argument and the other id as the second.
    /// </summary>
    public static bool IsSameKind(this EPropId id, EPropId other) => PropManager.IsSameKind(id, other);
    /// <summary>
    /// Lets call sites write id.GetRotatableDir() without naming PropManager.
    /// </summary>
    public static EDir GetRotatableDir(this EPropId id) => PropManager.GetRotatableDir(id);
}
