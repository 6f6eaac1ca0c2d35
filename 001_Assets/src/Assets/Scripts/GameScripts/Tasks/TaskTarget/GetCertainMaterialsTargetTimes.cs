/*
 * Adds up gains of chosen materials toward a task target, using a listener for player property
 * changes that is held in an event group.
 */
using System.Collections.Generic;
using Builtin.Common.Framework;
using static Events;

public class GetCertainMaterialsTargetTimes : TaskTarget
{
    private EventGroup _eventGroup = new EventGroup();
    public HashSet<EPropId> materialSet = new HashSet<EPropId>();
    public override void AddDelegate()
    {
        _eventGroup.AddListener<PlayerPropertyChanged<System.Enum>>(OnGetMaterial);
    }
    public override void RemoveDelegate()
    {
        _eventGroup.Dispose();
    }
    private void OnGetMaterial(PlayerPropertyChanged<System.Enum> obj)
    {
        // Changes whose id is not an EPropId are ignored.
        if (!(obj.id is EPropId id))
            return;
        if (!materialSet.Contains(id))
            return;
        // Only gains count: a change from 3 to 7 adds 4, and a drop adds nothing.
        if (obj.value > obj.oldValue)
            TargetProgress += obj.value - obj.oldValue;
    }
}
