/*
 * Holds one asset entry's key, mode and path, and wraps them into a resource reference; subclasses
 * override SetTerm to build localization terms.
 */
using System.IO;
using Framework.Resource;
using UnityEngine;

public class LPAsset
{
    public string key;
    public LPMode mode;
    public string path;
    Reference<Object> _refObj;
    GameObject _prefab;

    public LPAsset SetPrefab(GameObject prefab)
    {
        _prefab = prefab;
        
        return this;
    }

    public void SetRef()
    {
        var resName = Path.GetFileName(path);
        _refObj = new Reference<Object>
        {
            path = new ReferencePath
            {
                path = path,
                name = key != resName ? key : null,
            }
        };
    }
    
    public virtual void SetTerm() {}
}
