using UnityEngine;
using UnityEngine.Audio;

// The audio jobs (M21, M29) are played in the booted game (tests/CampEvents); what stays is the AudioManager that
// MetaJobs2RewardTests' small world uses.
public static class MetaJobs2AudioTests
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
}
