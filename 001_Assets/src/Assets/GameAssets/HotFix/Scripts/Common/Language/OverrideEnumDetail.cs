/*
 * Base for components that substitute name and description text for enum values accepted by
 * CanOverride.
 */
using System;

public abstract class OverrideEnumDetail : BaseMonoBehaviour
{
    public abstract bool CanOverride(Enum target);

    public abstract string GetName(Enum target);
    public abstract string GetInfo(Enum target);
}
