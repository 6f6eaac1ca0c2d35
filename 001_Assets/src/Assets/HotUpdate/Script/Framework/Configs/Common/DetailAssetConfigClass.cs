/*
 * Part of a partial class: stores each grouping of LPAsset under its key in _conflictConfigs,
 * alongside two asset lists and a flag.
 */
using System.Collections.Generic;
using System.Linq;

public partial class DetailAssetConfigClass {
    private void AddConflictGroup(IGrouping<string, LPAsset> t)
    {
        _conflictConfigs.Add(t.Key, t.ToList());
    }

    private bool _showConfigs = true;

    private List<LPAsset> _allConfigs = new List<LPAsset>();
    private List<LPAsset> _willAddConfigs = new List<LPAsset>();
}
