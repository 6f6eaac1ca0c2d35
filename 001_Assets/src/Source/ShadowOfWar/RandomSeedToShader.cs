/*
 * Gives each sprite a random _RandomSeed through one static, shared MaterialPropertyBlock.
 */
using UnityEngine;

public class RandomSeedToShader : MonoBehaviour
{
    private static readonly int RandomSeed = Shader.PropertyToID("_RandomSeed");

    private static MaterialPropertyBlock _block;

    private void Awake()
    {
        if (_block == null)
        {
            _block = new MaterialPropertyBlock();
        }
        
        var ren = GetComponent<SpriteRenderer>();

        // Integer overload, whose max is excluded, so seeds run from 0 to 359.
        _block.SetFloat(RandomSeed, Random.Range(0, 360));
        ren.SetPropertyBlock(_block);
    }
}
