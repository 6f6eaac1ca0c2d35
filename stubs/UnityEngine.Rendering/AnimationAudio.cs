// Stands in for Unity's animation, particle, audio, video and gyroscope types (UnityEngine.Animator,
// AnimatorStateInfo, Animation, RuntimeAnimatorController, ParticleSystem, AudioSource, AudioClip,
// UnityEngine.Audio.AudioMixer, UnityEngine.Video.VideoPlayer, Gyroscope). They hold their state:
// play flags, parameters, clip, volume; no animation is sampled and no sound is made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_NormalizedTime;
        internal float m_Length;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
    }

    // Keeps parameters and the current state; the state's time runs with the frame (length unknown: 1 s).
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        private int m_State;
        private float m_StateStart;

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name) => name == null ? 0 : StableHash(name);
        private static int StableHash(string s) { unchecked { int h = (int)2166136261; foreach (char c in s) h = (h ^ c) * 16777619; return h; } }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// Triggers are only recorded: no transitions run and nothing clears them, so the state
        /// changes only through Play, while in Unity a trigger drives the state machine and resets
        /// once used.
        /// </summary>
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// layer is ignored, so one current state serves every layer, where Unity keeps a state per
        /// layer.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_State = stateNameHash;
            m_StateStart = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime) / Mathf.Max(speed, 1e-6f);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { m_Hash = m_State, m_Length = 1f, m_NormalizedTime = (Time.time - m_StateStart) * speed };

    }

    // legacy Animation component
    public sealed class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = true; return true; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public struct ParticleSystemMinMaxCurve
    {
        public float constant { get; set; }
        public ParticleSystemMinMaxCurve(float constant) { this.constant = constant; }
        public static implicit operator ParticleSystemMinMaxCurve(float constant) => new ParticleSystemMinMaxCurve(constant);
    }

    public sealed class ParticleSystem : Component
    {
        private readonly MainState m_Main = new MainState();
        private readonly EmissionState m_Emission = new EmissionState();
        private sealed class MainState { public ParticleSystemMinMaxCurve startSpeed = 5f; }
        private sealed class EmissionState { public ParticleSystemMinMaxCurve rateOverTime = 10f; }

        public struct MainModule
        {
            private readonly MainState m_S;
            internal MainModule(object s) { m_S = (MainState)s; }
            public ParticleSystemMinMaxCurve startSpeed { get => m_S.startSpeed; set => m_S.startSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly EmissionState m_S;
            internal EmissionModule(object s) { m_S = (EmissionState)s; }
            public ParticleSystemMinMaxCurve rateOverTime { get => m_S.rateOverTime; set => m_S.rateOverTime = value; }
        }

        public MainModule main => new MainModule(m_Main);
        public EmissionModule emission => new EmissionModule(m_Emission);
        public bool isPlaying { get; private set; }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren) { yield return this; yield break; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) yield return p;
        }

        public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.isPlaying = true; }
        public void Pause(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.isPlaying = false; }
        /// <summary>
        /// stopBehavior is ignored because no particles exist to clear.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        { foreach (var p in Systems(withChildren)) p.isPlaying = false; }
    }

    public sealed class AudioClip : Object
    {
        private AudioClip() { }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public bool loop { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { if (clip != null) isPlaying = true; }
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
    }

    public class Gyroscope
    {
        internal Gyroscope() { }
        public bool enabled { get; set; }
        // no device: the attitude stays at rest
        public Quaternion attitude => Quaternion.identity;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
        /// <summary>
        /// Any name is accepted and reported as set, where Unity returns false for a name that is
        /// not an exposed parameter; GetFloat here returns false until SetFloat has stored a value.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Params.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        // no video plays here, so the loop point is never reached
        public event EventHandler loopPointReached;
    }
}
