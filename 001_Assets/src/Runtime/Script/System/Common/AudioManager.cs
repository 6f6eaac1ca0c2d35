/*
 * Keeps one AudioManager per scene that drives music and sound effects through two child
 * AudioSources and exposed AudioMixer parameters. Mute flags and volumes live in PlayerPrefs
 * wrappers. These are loaded in Awake, reloaded when a KVSaveFetched event arrives, and applied by
 * Start. Linear volumes between 0 and 1 are written to the mixer in decibels as 20·log10. One-shot
 * effects are throttled by a list of recent priorities that PlaySFX appends to and Update trims on
 * a 0.1 second timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using static Events;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Audio;

public class AudioManager : SerializedMonoBehaviour {
    public static AudioManager Instance;
    public AudioMixer mixer;
    protected AudioSource _musicAudioSource;
    protected AudioSource _sfxAudioSource;

    /// <summary>
    /// The first child's AudioSource is found lazily and cached. Unity's null check makes it fetch
    /// again after the cached component is destroyed.
    /// </summary>
    protected AudioSource musicAudioSource {
        get {
            if (!_musicAudioSource) {
                _musicAudioSource = transform?.GetChild(0)?.GetComponent<AudioSource>();
            }

            return _musicAudioSource;
        }
    }

    /// <summary>
    /// This uses the same lazy lookup, but for the second child, which plays the sound effects.
    /// </summary>
    protected AudioSource sfxAudioSource {
        get {
            if (!_sfxAudioSource) {
                _sfxAudioSource = transform?.GetChild(1)?.GetComponent<AudioSource>();
            }

            return _sfxAudioSource;
        }
    }

    /// <summary>
    /// sfx_ui_simple_click and sfx_traincamp_upgrade both have the value 15, so they are the same
    /// key in defaultAudioClipDict.
    /// </summary>
    public enum AudioType {
        none = 0,
        st_music = 1,
        sfx_scene_background = 2,
        sfx_atkprop_start = 3,
        sfx_atkprop_hit = 4,
        sfx_ui_click = 5,
        sfx_ui_open = 6,
        sfx_ui_close = 7,
        sfx_ui_simple_click = 15,
        sfx_game_win = 8,
        sfx_game_lose = 9,
        sfx_build_confirm = 10,
        sfx_build_remove = 11,
        sfx_item_collect = 12, // 获得道具
        sfx_npc_talk = 13, // NPC对话
        sfx_traincamp_press = 14, // 升级页摇杆
        sfx_traincamp_upgrade = 15, // 升级页摇杆
        sfx_material_get = 16, // 建升级页获取升级材料
        sfx_research_upgrade = 17, // 科技页进行升级
        sfx_treasure_roll = 18, // 宝物roll出结果 
        sfx_netural_servant = 22, // 打开过银色和金色宝箱
        sfx_netural_enemy = 23, // 打开过铜色宝箱
        sfx_enemy_spawn = 24, // 小怪(3个怪以上开始播)
        sfx_boss_spawn = 25, // boss
        sfx_boss_die = 26, // boss消失
        sfx_storm = 27, // 沙漠天气音效
        sfx_open_chestS = 28, //开小箱子
        sfx_open_chestL = 29, //开大箱子
        OpenChest = 30, OpenChestTeam = 31, PanelOpen = 32, PanelClose = 33, PanelWin = 34, PanelDefeat = 35,
    }

    /// <summary>
    /// PlayMusic indexes st_music here directly, so that entry must exist whenever PlayMusic is
    /// called without a clip.
    /// </summary>
    public Dictionary<AudioType, AudioClip> defaultAudioClipDict = new Dictionary<AudioType, AudioClip>();

    public int maxSfxCount = 11;
    /// <summary>
    /// Holds the priorities of recently started one-shots in the order PlaySFX appended them. Index
    /// 0 is the entry PlaySFX compares against.
    /// </summary>
    protected List<int> sfxPriorityList = new List<int>();

    private void Awake() {
        // The newest instance wins: the GameObject of an existing instance is destroyed before
        // this one is registered.
        if (Instance) {
            Destroy(Instance.gameObject);
        }

        Instance = this;

        // The settings must exist before Start runs, because Start reads disableBgm and
        // disableSfx.
        LoadSetting();

        _eventGroup = new Builtin.Common.Framework.EventGroup();
        _eventGroup.AddListener<KVSaveFetched>(OnKVSaveFetched);
    }

    private void OnDestroy() {
        _eventGroup.Dispose();
    }

    public void ClearSettingContent() {
        disableBgm.Value = false;
        disableSfx.Value = false;
        bgmValue.Value = 1;
        sfxValue.Value = 1;
    }

    private void LoadSetting() {
        // The mute flags are created only when missing, while both volume wrappers are recreated
        // on every call.
        if (disableBgm == null) {
            disableBgm = new PlayerPrefsBool("disableBgm", false);
        }

        if (disableSfx == null) {
            disableSfx = new PlayerPrefsBool("disableSfx", false);
        }

        bgmValue = new PlayerPrefsFloat("bgmValue", 1f);
        sfxValue = new PlayerPrefsFloat("sfxValue", 1f);
    }

    private void OnKVSaveFetched(KVSaveFetched obj) {
        LoadSetting();
        // Start is called directly so the reloaded mute state reaches the mixer at once.
        Start();
    }

    private void Start() {
        if (disableBgm.Value)
            MuteMusic();
        else
            OpenMusic();

        if (disableSfx.Value)
            MuteSFX();
        else
            OpenSFX();
    }

    private string _musicDesc = "musicVol";
    private string _cutsceneVolDesc = "cutsceneVol";
    private string _sfxVolDesc = "sfxVol";

    private void Update() {
        if (sfxPriorityList.Count > 0) {
            // RemoveFirst runs at most once per 0.1 seconds, so a full list of 11 entries takes
            // about 1.1 seconds to clear.
            if (Time.time - lastTime > 0.1f) {
                sfxPriorityList.RemoveFirst();
                lastTime = Time.time;
            }
        }
    }

    protected float lastTime = 0;

    public void FadeMusicToCutscene(float volume) {
        if (!IsMusicOn())
            return;

        // Completes and kills any earlier fade with this object's name id, so two fades never
        // fight over the same parameter.
        DOTween.Kill(name, true);
        mixer.GetFloat(_musicDesc, out float cache);
        // Converts the mixer's decibels back to linear, so -20 dB becomes 0.1. The tween then
        // moves that value to volume over one second and writes it back in decibels on each
        // update.
        cache = Mathf.Pow(10f, cache / 20f);
        DOTween.To(() => cache, (t) => cache = t, volume, 1f)
            .OnUpdate(() => {
                mixer.SetFloat(_musicDesc, Mathf.Log10(cache) * 20);
            }).SetId(name);
    }

    public void SoundFade(float val, float second) {
        if (!musicAudioSource)
            return;
        // The source pauses once the fade ends at or below 0 and plays once it ends at or above 1.
        // Values in between leave playback as it is.
        musicAudioSource.DOFade(val, second).OnComplete(() => {
            if (val <= 0)
                musicAudioSource.Pause();
            if (val >= 1)
                musicAudioSource.Play();
        });
    }

    public void PlayMusic(AudioClip clip = null) {
        if (!clip) {
            clip = defaultAudioClipDict[AudioType.st_music];
        }

        if (musicAudioSource) {
            musicAudioSource.clip = clip;
            musicAudioSource.Play();
        }
    }

    public void StopMusic() {
        if (musicAudioSource) {
            musicAudioSource.Stop();
        }
    }

    public void PlayButtonClickSFX() {
        // Priority 63 is below the default of 128. When the list is full and its first entry is
        // 128, a click still plays while a default-priority effect is dropped.
        PlaySFX(AudioType.sfx_ui_click, null, 63);
    }

    public void PlayButtonPressSFX() {
        // Effects requested in the first second after a level loads are ignored.
        if (Time.timeSinceLevelLoad < 1f)
            return;
        if (!defaultAudioClipDict.ContainsKey(AudioType.sfx_traincamp_press))
            return;

        var clip = defaultAudioClipDict[AudioType.sfx_traincamp_press];
        // The press loop is not restarted while the same clip is already playing.
        if (clip == sfxAudioSource.clip && sfxAudioSource.isPlaying)
            return;

        if (sfxAudioSource) {
            sfxAudioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
            sfxAudioSource.volume = UnityEngine.Random.Range(0.9f, 1.0f);
            sfxAudioSource.priority = 0;
            sfxAudioSource.clip = clip;

            sfxAudioSource.Play();
        }
    }

    public void StopButtonPressSFX() {
        sfxAudioSource.Stop();
        sfxAudioSource.clip = null;
        sfxAudioSource.loop = false;
    }

    public void PlaySFX(AudioType type, AudioClip clip = null, int priority = 128) {
        if (Time.timeSinceLevelLoad < 1f)
            return;

        // When the list is full, a request is dropped if the first entry is at or below its
        // priority. With the first entry at 100, priority 128 is skipped and priority 63 plays.
        if (sfxPriorityList.Count >= maxSfxCount && sfxPriorityList[0] <= priority)
            return;

        if (!clip && !defaultAudioClipDict.ContainsKey(type))
            return;
        if (!clip)
            clip = defaultAudioClipDict[type];

        if (sfxAudioSource) {
            // PlayOneShot ignores .clip. Clearing it stops the same-clip check in
            // PlayButtonPressSFX from matching a press clip that was set earlier.
            sfxAudioSource.clip = null;
            sfxAudioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
            sfxAudioSource.volume = UnityEngine.Random.Range(0.9f, 1.0f);
            sfxAudioSource.priority = priority;

            sfxAudioSource.PlayOneShot(clip);
            sfxPriorityList.Add(priority);
        }
    }

    public float musicVolume {
        get { return bgmValue.Value; }
        set {
            // The floor keeps log10 finite: 0.001 gives -60 dB. While music is disabled, that
            // floor is forced. The setter does not store into bgmValue.
            var realVal = Mathf.Max(value, 0.001f);
            if (disableBgm.Value)
                realVal = 0.001f;

            SetMusicVol(realVal);
        }
    }

    public PlayerPrefsBool disableBgm;

    public float sfxVolume {
        get { return sfxValue.Value; }
        set {
            var realVal = Mathf.Max(value, 0.001f);
            if (disableSfx.Value)
                realVal = 0.001f;

            // Same floor and mute rule as musicVolume, but written straight to the SFX mixer
            // parameter.
            mixer.SetFloat(_sfxVolDesc, Mathf.Log10(realVal) * 20);
        }
    }

    public PlayerPrefsBool disableSfx;

    public PlayerPrefsFloat bgmValue;
    public PlayerPrefsFloat sfxValue;

    #region function

    public bool IsMusicOn() {
        return !disableBgm.Value;
    }

    public bool IsSFXOn() {
        return !disableSfx.Value;
    }

    public void OpenMusic() {
        // The flag is cleared before the musicVolume setter runs, so the setter applies the stored
        // value with its floor instead of the muted level.
        SetMusicVol(bgmValue.Value);
        disableBgm.Value = false;
        musicVolume = bgmValue.Value; //重置音量
    }

    public void MuteMusic() {
        // 0.0001 maps to -80 dB. The stored bgmValue stays untouched so OpenMusic can restore it.
        SetMusicVol(0.0001f);
        disableBgm.Value = true;
    }

    public void OpenSFX() {
        // A stored value of 0 would give negative infinity here. The sfxVolume setter just below
        // then rewrites the level with its 0.001 floor.
        mixer.SetFloat(_sfxVolDesc, Mathf.Log10(sfxValue.Value) * 20);
        disableSfx.Value = false;
        sfxVolume = sfxValue.Value;
    }

    public void MuteSFX() {
        mixer.SetFloat(_sfxVolDesc, Mathf.Log10(0.0001f) * 20);
        disableSfx.Value = true;
    }

    /// <summary>
    /// 设置音量
    /// </summary>
    /// <param name="val">Min: 0.0001 Max: 1</param>
    public void SetMusicVol(float val) {
        // Music and cutscene parameters always get the same level: 0.5 becomes about -6.02 dB on
        // both.
        mixer.SetFloat(_musicDesc, Mathf.Log10(val) * 20);
        mixer.SetFloat(_cutsceneVolDesc, Mathf.Log10(val) * 20);
    }

    /// <summary>
    /// 缓存BGM音量大小
    /// </summary>
    /// <param name="value"></param>
    public void SetMusicCacheValue(float value) {
        // Only stores the preference. The mixer changes when musicVolume is set or OpenMusic runs.
        bgmValue.Value = value;
    }

    /// <summary>
    /// 缓存SFX音量大小
    /// </summary>
    /// <param name="value"></param>
    public void SetSfxCacheValue(float value) {
        sfxValue.Value = value;
    }

    #endregion

    private void OnDisable() {
    }

    /// <summary>
    /// Created in Awake and disposed in OnDestroy. It carries the KVSaveFetched subscription that
    /// reloads the settings.
    /// </summary>
    private Builtin.Common.Framework.EventGroup _eventGroup;
}
