// Stand-in for spine-unity (Esoteric Software): SkeletonDataAsset (skeleton data from its skeletonJSON
// TextAsset, Spine's JSON export), SkeletonRenderer / SkeletonAnimation (a MonoBehaviour whose Update
// advances its AnimationState by Time.deltaTime, or unscaled time) and SkeletonGraphic (the uGUI one).
// A renderer with no data asset gets empty skeleton data so its state still runs. Nothing is drawn.
// Spine.Unity.Examples is imported and never used.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public TextAsset skeletonJSON;
        public float scale = 0.01f;
        public float defaultMix;
        [NonSerialized] SkeletonData skeletonData;
        [NonSerialized] AnimationStateData stateData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null)
            {
                string json = null;
                try { json = skeletonJSON != null ? skeletonJSON.text : null; }
                catch (Exception e) { if (!quiet) Debug.LogException(e); }
                // When skeletonJSON is unset, this stub logs nothing and still passes a null
                // string to SkeletonData.FromJson, whereas spine-unity logs an error unless quiet
                // and returns null.
                skeletonData = SkeletonData.FromJson(json, name);
            }
            return skeletonData;
        }

        public AnimationStateData GetAnimationStateData()
        {
            if (stateData == null) stateData = new AnimationStateData(GetSkeletonData(true)) { DefaultMix = defaultMix };
            return stateData;
        }

        public void Clear() { skeletonData = null; stateData = null; }
    }

    internal static class SkeletonSetup
    {
        /// <summary>
        /// A null asset gives new empty skeleton data instead of failing, so Initialize sets valid
        /// and the state runs; in spine-unity a renderer or graphic without a data asset stays
        /// uninitialised.
        /// </summary>
        internal static SkeletonData Data(SkeletonDataAsset asset) => asset != null ? asset.GetSkeletonData(false) : new SkeletonData();
        internal static AnimationStateData StateData(SkeletonDataAsset asset)
            => asset != null ? asset.GetAnimationStateData() : new AnimationStateData(new SkeletonData());
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);
        public event SkeletonRendererDelegate OnMeshAndMaterialsUpdated;

        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        [NonSerialized] public bool valid;
        [NonSerialized] public Skeleton skeleton;

        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

        public virtual void Awake() { Initialize(false); }

        public virtual void ClearState()
        {
            skeleton = null;
            valid = false;
        }

        /// <summary>Builds the skeleton from the data asset (again if overwrite).</summary>
        public virtual void Initialize(bool overwrite, bool quiet = false)
        {
            if (valid && !overwrite) return;
            skeleton = new Skeleton(SkeletonSetup.Data(skeletonDataAsset));
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            valid = true;
        }

        protected void RaiseMeshAndMaterialsUpdated() => OnMeshAndMaterialsUpdated?.Invoke(this);

        public virtual void LateUpdate()
        {
            // Only raises OnMeshAndMaterialsUpdated; spine-unity's LateUpdate first rebuilds the
            // mesh and materials, which never happens here.
            if (valid) RaiseMeshAndMaterialsUpdated();
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        [NonSerialized] public AnimationState state;
        [SerializeField] protected string _animationName;
        public bool loop;
        public float timeScale = 1f;
        [SerializeField] protected bool unscaledTime;

        public AnimationState AnimationState { get { Initialize(false); return state; } }
        public bool UnscaledTime { get => unscaledTime; set => unscaledTime = value; }

        /// <summary>Track 0's animation; setting it plays that animation (loop as set on the component).</summary>
        public string AnimationName
        {
            get
            {
                if (!valid) return _animationName;
                var entry = state.GetCurrent(0);
                return entry?.Animation?.Name;
            }
            set
            {
                _animationName = value;
                if (!valid) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        public override void ClearState()
        {
            base.ClearState();
            state?.ClearTracks();
        }

        public override void Initialize(bool overwrite, bool quiet = false)
        {
            if (valid && !overwrite) return;
            base.Initialize(overwrite, quiet);
            state = new AnimationState(SkeletonSetup.StateData(skeletonDataAsset));
            if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
        }

        void Update()
        {
            Update(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        /// <summary>Advances the animation state by deltaTime (times timeScale).</summary>
        public virtual void Update(float deltaTime)
        {
            if (!valid || state == null) return;
            state.Update(deltaTime * timeScale);
            // Unlike spine-unity, UpdateWorldTransform is not called after Apply, so bone world
            // positions are not recomputed here; SkeletonGraphic.Update(float) below behaves the
            // same way.
            state.Apply(skeleton);
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;
        public bool unscaledTime;
        [NonSerialized] protected Skeleton skeleton;
        [NonSerialized] protected AnimationState state;

        public bool IsValid => skeleton != null;
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } set { skeleton = value; } }
        public SkeletonData SkeletonData { get { Initialize(false); return skeleton?.Data; } }
        public AnimationState AnimationState { get { Initialize(false); return state; } }
        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

        public static SkeletonGraphic AddSkeletonGraphicComponent(GameObject gameObject, SkeletonDataAsset skeletonDataAsset, Material material = null)
        {
            var g = gameObject.AddComponent<SkeletonGraphic>();
            if (skeletonDataAsset != null)
            {
                g.material = material;
                g.skeletonDataAsset = skeletonDataAsset;
                g.Initialize(false);
            }
            return g;
        }

        public void Clear()
        {
            skeleton = null;
            state = null;
        }

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite) return;
            skeleton = new Skeleton(SkeletonSetup.Data(skeletonDataAsset));
            state = new AnimationState(SkeletonSetup.StateData(skeletonDataAsset));
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            if (!string.IsNullOrEmpty(startingAnimation)) state.SetAnimation(0, startingAnimation, startingLoop);
        }

        /// <summary>Sizes the RectTransform to the skeleton's bounds: without meshes there are none, so false.</summary>
        public bool MatchRectTransformWithBounds() => false;

        protected virtual void Update()
        {
            if (freeze) return;
            Update(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        public virtual void Update(float deltaTime)
        {
            if (!IsValid || state == null) return;
            state.Update(deltaTime * timeScale);
            state.Apply(skeleton);
        }
    }

    public class SkeletonUtility : MonoBehaviour
    {
        public Transform boneRoot;
        public Transform GetBoneRoot() => boneRoot;
    }

    public static class SkeletonExtensions
    {
        public static Color GetColor(this Skeleton s) => new Color(s.R, s.G, s.B, s.A);
        public static void SetColor(this Skeleton skeleton, Color color) { skeleton.R = color.r; skeleton.G = color.g; skeleton.B = color.b; skeleton.A = color.a; }
        public static void SetLocalScale(this Skeleton skeleton, Vector2 scale) { skeleton.ScaleX = scale.x; skeleton.ScaleY = scale.y; }
    }
}

namespace Spine.Unity.Examples { internal static class UnusedNamespaceMarker { } }
