/// <summary>
/// Satisfied while a building is being placed and PropManager.IsPlaceInItem accepts its Prop id;
/// with no building in placement it is false.
/// </summary>
public class RequireBdInDragIsPi : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return BuildManager.Instance.newBuilding != null && PropManager.IsPlaceInItem(BuildManager.Instance.newBuilding.GetComponent<Prop>().id);
    }
}
