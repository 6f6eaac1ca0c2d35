using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// M29 audio: the settings toggle mutes the music through the mixer, the choice outlives the session; sfx play.
[Collection("Engine")]
public class MetaJobs2AudioTests
{
    internal static AudioManager Audio(AudioMixer mixer)
    {
        var go = new GameObject("AudioManager");
        go.SetActive(false);
        MetaJobs2Fixture.Child(go.transform, "music").AddComponent<AudioSource>();
        MetaJobs2Fixture.Child(go.transform, "sfx").AddComponent<AudioSource>();
        var audio = go.AddComponent<AudioManager>();
        audio.mixer = mixer;
        go.SetActive(true);
        return audio;
    }

    [Fact]
    public void MusicToggleMutesTheMixerAndTheNextSessionStartsMuted()
    {
        MetaJobs2Fixture.Managers();
        PlayerPrefs.SetInt("disableBgm", 0);
        PlayerPrefs.SetFloat("bgmValue", 0.1f);
        var mixer = new AudioMixer();
        Audio(mixer);
        var toggle = new GameObject("musicToggle").AddComponent<MusicSFXToggle>();
        toggle.bMusic = true;
        Engine.Step();
        Assert.False(toggle.isOn);
        mixer.GetFloat("musicVol", out var db);
        Assert.Equal(-20f, db, 3); // 0.1 of full volume

        toggle.isOn = true; // the player taps it
        mixer.GetFloat("musicVol", out db);
        Assert.Equal(-80f, db, 3);
        Assert.False(AudioManager.Instance.IsMusicOn());

        var mixer2 = new AudioMixer();
        Audio(mixer2); // the next session's manager
        Engine.Step();
        mixer2.GetFloat("musicVol", out db);
        Assert.Equal(-80f, db, 3);
        mixer2.GetFloat("cutsceneVol", out db);
        Assert.Equal(-80f, db, 3);

        AudioManager.Instance.OpenMusic();
        mixer2.GetFloat("musicVol", out db);
        Assert.Equal(-20f, db, 3);
    }
}

// M21 settings, audio page: the sliders start at the saved volumes and set the mixer and the saved value; while sfx is
// muted a slider only moves the saved value.
[Collection("Engine")]
public class MetaJobs2AudioSettingTests
{
    static T Part<T>(Transform parent, string name) where T : Component
    {
        var go = MetaJobs2Fixture.Child(parent, name);
        if (typeof(T) == typeof(MusicSFXToggle)) // knob image with its label, as the settings prefab holds it
            MetaJobs2Fixture.Child(MetaJobs2Fixture.Child(go.transform, "knob").AddComponent<UnityEngine.UI.Image>().transform, "label")
                .AddComponent<UnityEngine.UI.Text>();
        return go.AddComponent<T>();
    }

    [Fact]
    public void SlidersStartAtTheSavedVolumeAndMoveMixerAndSaveUnlessMuted()
    {
        MetaJobs2Fixture.Managers();
        PlayerPrefs.SetInt("disableSfx", 0);
        PlayerPrefs.SetFloat("sfxValue", 0.5f);
        var mixer = new AudioMixer();
        var audio = MetaJobs2AudioTests.Audio(mixer);
        var page = new GameObject("audioSetting");
        page.SetActive(false);
        var sfxToggle = Part<MusicSFXToggle>(page.transform, "sfxToggle");
        Part<MusicSFXToggle>(page.transform, "musicToggle").bMusic = true;
        Part<UnityEngine.UI.Slider>(page.transform, "musicSlider");
        var sfxSlider = Part<UnityEngine.UI.Slider>(page.transform, "sfxSlider");
        page.AddComponent<UIAudioSetting>();
        page.SetActive(true);
        Engine.Step();
        Assert.Equal(0.5f, sfxSlider.value);

        sfxSlider.value = 0.1f;
        mixer.GetFloat("sfxVol", out var db);
        Assert.Equal(-20f, db, 3);
        Assert.Equal(0.1f, PlayerPrefs.GetFloat("sfxValue"), 3);

        sfxToggle.isOn = true; // mute effects
        Assert.False(audio.IsSFXOn());
        sfxSlider.value = 1f;
        mixer.GetFloat("sfxVol", out db);
        Assert.Equal(-60f, db, 3);
        Assert.Equal(1f, PlayerPrefs.GetFloat("sfxValue"), 3);

        sfxToggle.isOn = false; // unmuted at the volume chosen meanwhile
        mixer.GetFloat("sfxVol", out db);
        Assert.Equal(0f, db, 3);
    }
}
