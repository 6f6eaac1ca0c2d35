/*
 * Quantity picker whose value is the slider's value truncated to int. Init(int, Action) sets the
 * upper limit, adds the change callback and starts at 1. The add and sub buttons step the slider
 * by one, and every slider change is clamped to at least 1 before the callback runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MultipleCmp : MonoBehaviour
{
    public int maxExchange = 1;
    public Button addBtn;
    public Button subBtn;
    public Slider slider;
    public Action onSliderChangeCallBack;
    private bool listenersAdded;

    public int value
    {
        get { return (int)slider.value; }
    }

    /// <summary>
    /// Finds missing references by child name; listenersAdded stops repeated Init calls from wiring
    /// the buttons and slider again.
    /// </summary>
    void Init()
    {
        if (!addBtn)
        {
            addBtn = transform.Find("AddBtn").GetComponent<Button>();
        }

        if (!subBtn)
        {
            subBtn = transform.Find("SubBtn").GetComponent<Button>();
        }

        if (!slider)
        {
            slider = transform.Find("Slider").GetComponent<Slider>();
        }

        if (listenersAdded)
        {
            return;
        }
        listenersAdded = true;

        addBtn.onClick.AddListener(() =>
        {
            slider.value += 1;
            onSliderChangeCallBack?.Invoke();
        });

        subBtn.onClick.AddListener(() =>
        {
            slider.value -= 1;
            onSliderChangeCallBack?.Invoke();
        });

        slider.onValueChanged.AddListener((_) =>
        {
            slider.value = Mathf.Clamp(slider.value, 1, slider.maxValue);
            onSliderChangeCallBack?.Invoke();
        });
    }

    public void Init(int maxExchang, Action callBack)
    {
        Init();
        maxExchange = maxExchang;
        // The upper limit is max(1, n) capped at 999: 0 gives 1, and 1500 gives 999. The callback
        // is added again on every call and is cleared only in OnDestroy.
        float val = Mathf.Max(1, maxExchang);
        slider.maxValue = Mathf.Min(val, 999f);
        slider.minValue = 0;
        if (callBack != null)
        {
            onSliderChangeCallBack += callBack;
        }

        slider.value = 1;
    }

    private void OnDestroy()
    {
        onSliderChangeCallBack = null;
    }
}
