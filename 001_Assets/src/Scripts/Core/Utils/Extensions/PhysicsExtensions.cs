using UnityEngine;

namespace Extensions
{
    public static class PhysicsExtensions
    {
        /// <summary>Returns the layers that a component will register collisions with.</summary>
        public static LayerMask GetCollidingLayers(this Component component)
        {
            return GetCollidingLayers(component.gameObject);
        }

        /// <summary>Returns the layers that a gameObject will register collisions with.</summary>
        public static LayerMask GetCollidingLayers(this GameObject obj)
        {
            var objLayer = obj.layer;
            var mask = 0;
            for (var layer = 0; layer < 32; layer++)
            {
                //跳过空layer
                if (string.IsNullOrEmpty(LayerMask.LayerToName(layer)))
                {
                    continue;
                }
                
                if (!Physics.GetIgnoreLayerCollision(objLayer, layer))
                {
                    mask |= (1 << layer);
                }
            }

            return mask;
        }

        /// <summary>Returns the world space position, as opposed to the local space position returned by default.</summary>
        public static Vector3 GetWorldPosition(this SphereCollider collider)
        {
            return collider.transform.TransformPoint(collider.center);
        }
    }
}
