/*
 * A toggle that mutes or unmutes music or sound effects, chosen by bMusic, and can optionally tint
 * its graphic; a checked toggle means the channel is muted.
 */
using UnityEngine;
using UnityEngine.UI;

public class MusicSFXToggle : Toggle
{
    public Color pressDownColor = Color.white;
    private Color _defaultColor = Color.white;
    public bool colorRefreshEnable = true;
    public bool bMusic; //Determine whether this button is used for music(set for music,else for sfx)


    protected override void Start()
    {
        base.Start();

        if (GameManager.Instance)
        {
            if (bMusic)
            {
                // isOn is assigned before any listener is added, so setting the initial state does
                // not flip the audio.
                isOn = !AudioManager.Instance.IsMusicOn();
                onValueChanged.AddListener(ToggleMusic);
            }
            else
            {
                isOn = !AudioManager.Instance.IsSFXOn();
                onValueChanged.AddListener(ToggleSFX);
            }

            if (colorRefreshEnable)
            {
                onValueChanged.AddListener(UpdateTargetGraphic); //添加一个当isOn改变时会改变颜色的函数
                // Remembers the resting colour so that unchecking returns the graphic to it.
                _defaultColor = targetGraphic ? targetGraphic.color : Color.white;
                UpdateTargetGraphic(isOn);
            }
        }
    }

    public void UpdateTargetGraphic(bool on)
    {
        if (targetGraphic)
        {
            targetGraphic.color = on ? pressDownColor : _defaultColor;
        }
    }

    public void ToggleMusic(bool on)
    {
        // Flips the current music state read from AudioManager rather than using the passed value,
        // then plays the click sound.
        if (AudioManager.Instance.IsMusicOn())
        {
            AudioManager.Instance.MuteMusic();
        }
        else
        {
            AudioManager.Instance.OpenMusic();
        }

        AudioManager.Instance?.PlayButtonClickSFX();
    }

    public void ToggleSFX(bool on)
    {
        if (AudioManager.Instance.IsSFXOn())
        {
            AudioManager.Instance.MuteSFX();
        }
        else
        {
            AudioManager.Instance.OpenSFX();
        }

        AudioManager.Instance?.PlayButtonClickSFX();
    }
}
