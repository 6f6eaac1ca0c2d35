/*
 * Gives each prop type its own render queue, starting at 3000 and counting up in the order types
 * are first seen. The queue is written to the shared material, so every renderer using that
 * material gets it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DynamicsRenderQueue : MonoBehaviour
{
    private Renderer _renderer;
    private Prop _prop;
    public static int rendererOffset = 3000;
    public static Dictionary<EPropId, int> rendererDict = new Dictionary<EPropId, int>();
    public int id = 0;

    void Start()
    {
        _renderer = GetComponentInChildren<Renderer>();
        if (_renderer && TryGetComponent<Prop>(out _prop))
        {
            if (rendererDict.ContainsKey(_prop.id))
            {
                _renderer.sharedMaterial.renderQueue = rendererDict[_prop.id];
            }
            else
            {
                // The post-increment stores the current offset and then advances it: the first
                // type gets 3000, the next 3001.
                rendererDict.Add(_prop.id, rendererOffset++);
                _renderer.sharedMaterial.renderQueue = rendererDict[_prop.id];
                id = rendererDict[_prop.id];
            }

            id = _renderer.sharedMaterial.renderQueue;
        }
    }
}
