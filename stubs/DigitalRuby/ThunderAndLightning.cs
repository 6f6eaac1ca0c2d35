// Stand-in for Thunder & Lightning (Digital Ruby): the bolt path script holds the path's points; no bolt is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    public class LightningBoltPathScript : MonoBehaviour
    {
        public List<GameObject> LightningPath = new List<GameObject>();
    }
}
