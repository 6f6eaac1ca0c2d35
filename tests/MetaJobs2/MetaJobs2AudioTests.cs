using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// M29 audio: the settings toggle mutes the music through the mixer, the choice outlives the session; sfx play.
[Collection("Engine")]
public class MetaJobs2AudioTests
{
    static AudioManager Audio(AudioMixer mixer)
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
