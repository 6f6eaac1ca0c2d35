/*
 * Creates one copy of each prefab in persistenceObjs and keeps these copies across scene loads. A
 * second manager destroys itself. Awake creates the copies unless G.isEnteredFromTitle is set;
 * otherwise AwakeCoroutine creates one per frame. Both paths skip prefabs that already have a live
 * copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PersistenceObjectManager : MonoBehaviour
{
    public List<GameObject> persistenceObjs;
    private Dictionary<GameObject, GameObject> _instances = new Dictionary<GameObject, GameObject>();    
    public static PersistenceObjectManager instance;

    void Awake()
    {
        if (instance)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        if(!G.isEnteredFromTitle)
            Load();
        DontDestroyOnLoad(gameObject);
    }

    private void Load()
    {
        foreach(var obj in persistenceObjs)
        {
            TryCreateInstance(obj);
        }
    }

    public IEnumerator AwakeCoroutine()
    {
        foreach (var obj in persistenceObjs)
        {
            TryCreateInstance(obj);
            yield return null;
        }
    }

    private void TryCreateInstance(GameObject obj)
    {
        // A destroyed copy compares equal to null in Unity, so it is created again, while a live
        // copy is kept.
        if(_instances.TryGetValue(obj, out var inst) && inst != null)
        {
            return;
        }
        
        var ins = Instantiate(obj);
        _instances[obj] = ins;
        DontDestroyOnLoad(ins);
    }
}
