/*
 * Plays clips configured on this object by audio type through AudioManager. It also plays a click
 * sound on left clicks when the object has a Button.
 */
using System.Collections.Generic;
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class AudioConfig
{
	public AudioManager.AudioType audioType;

	public AudioClip clip;
}
public class AudioComponent : SerializedMonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	public List<AudioConfig> audioConfigs;

	public Button button;

	/// <summary>
	/// Priority that PlayAudio passes to PlaySFX; PlayClick uses a fixed 63 instead.
	/// </summary>
	public int priority = 128;

	private void Start()
	{
		// Overwrites any button set in the inspector; if no Button is found, clicks play nothing.
		button = GetComponent<Button>();
	}

	public void PlayAudio(AudioManager.AudioType audioType)
	{
		// Only the first config of that type is used; if there is none, a null clip is still
		// passed on.
		int configIndex = audioConfigs.FindIndex((AudioConfig t) => t.audioType == audioType);
		AudioClip clip = null;
		if (configIndex != -1)
		{
			clip = audioConfigs[configIndex].clip;
		}
		if (audioType == AudioManager.AudioType.st_music)
		{
			AudioManager.Instance.PlayMusic(clip);
		}
		else
		{
			AudioManager.Instance.PlaySFX(audioType, clip, priority);
		}
	}

	public void PlayClick()
	{
		// Whichever click type appears first wins; a missing entry or a null clip falls back to
		// the default button click sound.
		int configIndex = audioConfigs.FindIndex((AudioConfig t) => t.audioType == AudioManager.AudioType.sfx_ui_simple_click || t.audioType == AudioManager.AudioType.sfx_ui_click);
		AudioClip audioClip = null;
		AudioConfig audioConfig = null;
		if (configIndex != -1)
		{
			audioConfig = audioConfigs[configIndex];
			audioClip = audioConfig.clip;
		}
		if (audioClip == null)
		{
			AudioManager.Instance.PlayButtonClickSFX();
		}
		else
		{
			AudioManager.Instance.PlaySFX(audioConfig.audioType, audioClip, 63);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left || button == null)
		{
			return;
		}
		PlayClick();
	}
}
