// Stand-in for Cinemachine 2.x (Unity): virtual cameras with priority, lens and follow target, a target
// group whose position is the weighted centre of its members, the framing transposer's zoom limits, the
// confiner's bounding shape, and a brain that each LateUpdate takes the enabled virtual camera of highest
// priority (the latest enabled wins a tie) and gives its Camera that camera's position and lens size.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DocumentationSortingAttribute : Attribute
    {
        public enum Level { Undoc, API, UserRef }
        public DocumentationSortingAttribute(Level category) { }
    }

    [Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        GameObject VirtualCameraGameObject { get; }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_MinimumOrthoSize = 1f;
        public float m_MaximumOrthoSize = 5000f;
    }

    public class CinemachineVirtualCamera : MonoBehaviour, ICinemachineCamera
    {
        internal static readonly List<CinemachineVirtualCamera> Enabled = new List<CinemachineVirtualCamera>();

        public int m_Priority = 10;
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 5f };
        public Transform m_Follow;

        public int Priority { get => m_Priority; set => m_Priority = value; }
        public Transform Follow { get => m_Follow; set => m_Follow = value; }
        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;

        /// <summary>The pipeline stage of that type (added when the camera has none yet).</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
            => GetComponent<T>() ?? gameObject.AddComponent<T>();

        void OnEnable() { Enabled.Remove(this); Enabled.Add(this); }
        void OnDisable() { Enabled.Remove(this); }

        /// <summary>Moves to the follow target (keeping its own z).</summary>
        internal void UpdateState()
        {
            if (m_Follow == null) return;
            var p = m_Follow.position;
            transform.position = new Vector3(p.x, p.y, transform.position.z);
        }
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        public enum UpdateMethod { Update, FixedUpdate, LateUpdate }

        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public UpdateMethod m_UpdateMethod = UpdateMethod.LateUpdate;
        public Target[] m_Targets = new Target[0];

        public void AddMember(Transform t, float weight, float radius)
        {
            var list = new List<Target>(m_Targets ?? new Target[0]);
            if (list.Exists(x => x.target == t)) return;
            list.Add(new Target { target = t, weight = weight, radius = radius });
            m_Targets = list.ToArray();
        }

        public void RemoveMember(Transform t)
        {
            if (m_Targets == null) return;
            var list = new List<Target>(m_Targets);
            list.RemoveAll(x => x.target == t);
            m_Targets = list.ToArray();
        }

        void Update() { if (m_UpdateMethod == UpdateMethod.Update) DoUpdate(); }
        void FixedUpdate() { if (m_UpdateMethod == UpdateMethod.FixedUpdate) DoUpdate(); }
        void LateUpdate() { if (m_UpdateMethod == UpdateMethod.LateUpdate) DoUpdate(); }

        /// <summary>Places the group at the weighted centre of its live members.</summary>
        void DoUpdate()
        {
            if (m_Targets == null) return;
            Vector3 sum = Vector3.zero; float w = 0f;
            foreach (var t in m_Targets)
                if (t.target != null && t.weight > 0f) { sum += t.target.position * t.weight; w += t.weight; }
            if (w > 0f) transform.position = sum / w;
        }
    }

    public class CinemachineConfiner : MonoBehaviour
    {
        public Collider2D m_BoundingShape2D;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>The enabled virtual camera of highest priority.</summary>
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCamera best = null;
                foreach (var v in CinemachineVirtualCamera.Enabled)
                    if (v != null && v.isActiveAndEnabled && (best == null || v.Priority >= best.Priority)) best = v;
                return best;
            }
        }

        void LateUpdate()
        {
            if (!(ActiveVirtualCamera is CinemachineVirtualCamera v)) return;
            v.UpdateState();
            var cam = GetComponent<Camera>();
            transform.position = v.transform.position;
            if (cam != null) cam.orthographicSize = v.m_Lens.OrthographicSize;
        }
    }
}
