/*
 * Builds a sound settings panel. Awake finds two MusicSFXToggle switches and two sliders by child
 * name and hooks their change events. Start copies the stored volumes into the sliders, and
 * OnEnable redraws each switch from AudioManager's on/off state. Each switch is drawn by a knob
 * Image (the toggle's first child) that holds a Text label (the knob's first child). InitBtn snaps
 * the knob's colour, position and label, while ToggleChangeHandle snaps them and then tweens them.
 * Slider moves write straight back into AudioManager, and OnDestroy removes the listeners.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Framework.Language;
using UnityEngine.EventSystems;
using Framework.UI;
using UnityEngine.Events;

public class UIAudioSetting : MonoBehaviour
{
    /// <summary>
    /// Label colours: dark grey when on, near white when off.
    /// </summary>
    Color _textOnColor = new Color(50 / 255f, 50 / 255f, 50 / 255f);
    Color _textOffColor = new Color(233 / 255f, 234 / 255f, 234 / 255f);

    /// <summary>
    /// Knob colours: yellow-green when on, grey when off.
    /// </summary>
    Color _btnOnColor = new Color(195 / 255f, 215 / 255f, 72 / 255f);
    Color _btnOffColor = new Color(117 / 255f, 118 / 255f, 119 / 255f);

    /// <summary>
    /// Knob offsets in the parent's local space: on sits 15.6 units left of centre, off sits 15.6
    /// units right.
    /// </summary>
    Vector3 _btnOnPos = new Vector3(-15.6f, 0, 0);
    Vector3 _btnOffPos = new Vector3(15.6f, 0, 0);

    public MusicSFXToggle musicToggle;
    public MusicSFXToggle sfxToggle;
    public Slider musicSlider;
    public Slider sfxSlider;

    void Awake()
    {
        // These exact child names must exist under this object, or the chained GetComponent or the
        // AddListener calls below fail.
        musicToggle = base.transform.FindDeepChild("musicToggle").GetComponent<MusicSFXToggle>();
        sfxToggle = base.transform.FindDeepChild("sfxToggle").GetComponent<MusicSFXToggle>();
        musicSlider = base.transform.FindDeepChild("musicSlider").GetComponent<Slider>();
        sfxSlider = base.transform.FindDeepChild("sfxSlider").GetComponent<Slider>();
        
        musicToggle.onValueChanged.AddListener(MusicToggleChange);
        sfxToggle.onValueChanged.AddListener(SfxToggleChange);
        musicSlider.onValueChanged.AddListener(MusicSliderChange);
        sfxSlider.onValueChanged.AddListener(SfxSliderChange);
    }

    void Start()
    {
        // Runs a layout pass on all canvases before the slider values are set.
        Canvas.ForceUpdateCanvases();
        // The listeners are already attached in Awake, so a slider value that changes here also
        // fires MusicSliderChange or SfxSliderChange, which writes the same volume back to
        // AudioManager.
        InitSlider();
    }
    
    void OnEnable()
    {
        // Runs on every enable, so the switches show changes made while the panel was hidden.
        InitBtnStatus();
    }

    private void InitSlider()
    {
        // Without an AudioManager, the sliders keep their prefab values.
        if (!AudioManager.Instance)
        {
            return;
        }

        if (musicSlider)
        {
            musicSlider.value = AudioManager.Instance.musicVolume;
        }
        if (sfxSlider)
        {
            sfxSlider.value = AudioManager.Instance.sfxVolume;
        }
    }


    void InitBtnStatus()
    {
        if (!AudioManager.Instance)
        {
            return;
        }
        
        // The switch look comes from AudioManager, not from the toggle's own value.
        bool on = AudioManager.Instance.IsMusicOn();
        Image img = musicToggle.transform.GetChild(0).GetComponent<Image>();
        Text text;
        if (img)
        {
            text = img.transform.GetChild(0).GetComponent<Text>();
            InitBtn(img, text, on);
        }

        on = AudioManager.Instance.IsSFXOn();
        img = sfxToggle.transform.GetChild(0).GetComponent<Image>();
        if (img)
        {
            text = img.transform.GetChild(0).GetComponent<Text>();
            InitBtn(img, text, on);
        }
    }
    
    void InitBtn(Image img, Text text, bool on)
    {
        if (img && text)
        {
            img.color = on ? _btnOnColor : _btnOffColor;
            text.color = on ? _textOnColor : _textOffColor;
            // Position is in world space, so TransformPoint converts the local offset; for
            // example, on places the knob at parent-local x = -15.6.
            img.rectTransform.position = img.rectTransform.parent.transform.TransformPoint(on ? _btnOnPos : _btnOffPos);

            text.text = on ? Lang.T("Common/Open") : Lang.T("Common/Close");
        }
    }

    void ToggleChangeHandle(Image img, Text text, bool on)
    {
        // The received toggle value is inverted before use, so a value of false draws the on look.
        on = !on;
        float duration = 0.5f;
        if (img && text)
        {
            // Kill with complete set to true jumps any running tweens on the knob and label to
            // their ends before new ones start, so two tweens never drive the same property.
            DOTween.Kill(img, true);
            DOTween.Kill(text, true);
            
            // InitBtn snaps colour, position and label to the target state first; the tweens below
            // then run toward that same target.
            InitBtn(img, text, on);

            Color endColor = on ? _btnOnColor : _btnOffColor;
            // SetUpdate(true) runs the colour tweens on unscaled time, so they also play while
            // Time.timeScale is 0. The move tween below has no such call and follows scaled time.
            img.DOColor(endColor, duration).SetUpdate(true);

            endColor = on ? _textOnColor : _textOffColor;
            text.DOColor(endColor, duration).SetUpdate(true);
            
            Vector3 pos = img.rectTransform.parent.transform.TransformPoint(on ? _btnOnPos : _btnOffPos);
            img.rectTransform.DOMove(pos, duration).SetEase(Ease.InSine);
            text.text = on ? Lang.T("Common/Open") : Lang.T("Common/Close");
        }
    }

    #region OnChange

    void MusicToggleChange(bool on)
    {
        if (musicToggle)
        {
            Image img = musicToggle.transform.GetChild(0).GetComponent<Image>();
            if (img)
            {
                Text text = img.transform.GetChild(0).GetComponent<Text>();
                ToggleChangeHandle(img, text, on);
            }
        }
    }

    void SfxToggleChange(bool on)
    {
        if (sfxToggle)
        {
            Image img = sfxToggle.transform.GetChild(0).GetComponent<Image>();
            if (img)
            {
                Text text = img.transform.GetChild(0).GetComponent<Text>();
                ToggleChangeHandle(img, text, on);
            }
        }
    }
    
    void MusicSliderChange(float value)
    {
        // Sets the live music volume and passes the same value to SetMusicCacheValue; the sfx
        // handler below does the same for effects.
        AudioManager.Instance.musicVolume = value;
        AudioManager.Instance.SetMusicCacheValue(value);
    }
    
    void SfxSliderChange(float value)
    {
        AudioManager.Instance.sfxVolume = value;
        AudioManager.Instance.SetSfxCacheValue(value);
    }

    #endregion

    void OnDestroy()
    {
        // Each reference is checked first because its object may already be destroyed when this
        // runs.
        if (musicToggle)
        {
            musicToggle.onValueChanged.RemoveListener(MusicToggleChange);
        }
        if (sfxToggle)
        {
            sfxToggle.onValueChanged.RemoveListener(SfxToggleChange);
        }
        if (musicSlider)
        {
            musicSlider.onValueChanged.RemoveListener(MusicSliderChange);
        }
        if (sfxSlider)
        {
            sfxSlider.onValueChanged.RemoveListener(SfxSliderChange);
        }
    }
}
