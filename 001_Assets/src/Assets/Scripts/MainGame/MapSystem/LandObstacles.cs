/*
 * Gives each child Prop a random sprite from an inspector-set pool for its prop id. RandomizeImg
 * fills the id-to-sprite cache on first use, then visits every Prop below this object, inactive
 * ones included, and sets the sprite on that Prop's SpriteRenderer.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = System.Random;

public class LandObstacles : SerializedMonoBehaviour
{
    [System.Serializable]
    public class SpriteCount
    {
        public Sprite sprite;
        public int count;
    }
    
    [System.Serializable]
    public class PropSprites
    {
        public EPropId propId;
        public List<SpriteCount> sprites;
    }
    public List<PropSprites> propSprites;

    Dictionary<EPropId, List<Sprite>> obscImgListDict = new Dictionary<EPropId, List<Sprite>>();
    
    public void RandomizeImg()
    {
        // The cache is built only while it is empty, so edits to propSprites after the first call
        // are ignored, and a repeated propId makes Dictionary.Add throw.
        if (obscImgListDict.Count <= 0)
        {
            foreach (var ps in propSprites)
            {
                List<Sprite> spriteList = new List<Sprite>();
                foreach (var sc in ps.sprites)
                {
                    spriteList.Add(sc.sprite, sc.count);
                }
                obscImgListDict.Add(ps.propId, spriteList);
            }
        }
        
        Prop[] props = transform.GetComponentsInChildren<Prop>(true);

        foreach (var prop in props)
        {
            // Props with no pool for their id keep their current sprite.
            if (obscImgListDict.ContainsKey(prop.id))
            {
                prop.GetComponent<SpriteRenderer>().sprite = obscImgListDict[prop.id].RandomItem();
            }
        }
    }
}
