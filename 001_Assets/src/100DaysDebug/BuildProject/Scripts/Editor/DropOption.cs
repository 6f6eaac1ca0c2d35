/*
 * Builds a dropdown from a list of strings. SetData stores the options, a getter for the selected
 * index and a selection callback, then spawns one clickable Text per option under a CurveLayout,
 * left collapsed. Clicking the drop button toggles the list open or closed. Opening it raises a
 * shared PassMask whose click closes the list again. Picking an option runs the callback and then
 * closes the list. When the list resizes, the button's height is animated to match and the
 * selected row is highlighted.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using Framework;
using Framework.Factory;
using UIKit;
using UnityEditor;
using UnityEngine;
using UnityEngine.UI;

public class DropOption : BaseMonoBehaviour
{
    public Button   dropBtn;
    public Text     dropText;
    public CurveLayout listCurveLayout;
    public Text     listText;
    /// <summary>
    /// Extra button height, added only while at least one option row is showing.
    /// </summary>
    [SerializeField] float _bottom = 10f;

    /// <summary>
    /// Caps how many rows the open list sizes itself for. Options beyond the cap are still spawned.
    /// </summary>
    public int maxCount = 4;
    
    private PassMask _passMask;
    public List<string> options;
    private bool _showed = false;
    private Action<int> _selectCallback;
    private Func<int> _getIndexAction;
    private Vector2 _listSize;


    /// <summary>
    /// Looked up once from the nearest parent Canvas on first use, then cached.
    /// </summary>
    private PassMask passMask
    {
        get
        {
            if (_passMask == null)
            {
                _passMask = PassMask.GetPassMask(transform.GetComponentInParent<Canvas>());
            }
            return _passMask;
        }
    }
    
    private void Awake()
    {
        dropBtn.onClick.AddListener(OnDropClicked);
        _listSize = listCurveLayout.rectTransform().rect.size;
    }

    public void SetData(List<string> data, Func<int> indexAction ,Action<int> callback)
    {
        options = data;
        _getIndexAction = indexAction;
        _selectCallback = callback;
        SpawnList();

    }

    private void SpawnList()
    {
        // 赋值
        listCurveLayout.forceSelfSize = Mathf.Min(maxCount, options.Count) * listCurveLayout.childSize;
        for (int i = 0; i < options.Count; i++)
        {
            var textObj = SpawnFactory.ExcludeFirstGet<Text>(i, listCurveLayout.transform);
            textObj.text = options[i];
            // Listeners are cleared first so that, if the factory returns the same object for an
            // index, calling SetData again does not add a second handler.
            textObj.GetComponent<Button>().onClick.RemoveAllListeners();
            // Copies the loop variable, because a C# for loop shares one variable across all
            // iterations. Without the copy, every closure would see options.Count.
            int innerIndex = i;
            textObj.GetComponent<Button>().onClick.AddListener(() => {OnOptionClicked(innerIndex);});
        }
        
        // 刷新布局
        listCurveLayout.SetChildren();

        // 关闭显示
        _showed = false;
        DropAnimation(false);
    }

    private void SetColor()
    {
        // Returns early when no index getter is set; the null-conditional call then yields null
        // and the pattern fails.
        if (_getIndexAction?.Invoke() is not { } index) return;
        
        for (int i = 0; i < listCurveLayout.children.Length; i++)
        {
            var text = listCurveLayout.children[i].GetComponent<Text>();
            // An index outside the child range leaves every row gray.
            text.color = i == index ? Color.white : Color.gray;
        }
    }

    void OnDropClicked()
    {
        _showed = !_showed;
        // Puts the mask above its sibling UI so it catches clicks anywhere outside the list. Its
        // listeners are cleared on every toggle, so it holds at most one handler, which closes the
        // list.
        passMask.transform.SetAsLastSibling();
        passMask.gameObject.SetActive(_showed);
        passMask.onClick.RemoveAllListeners();
        if (_showed)
        {
            passMask.onClick.AddListener(OnDropClicked);
        }
        DropAnimation();
    }

    void DropAnimation(bool needAnimation = true)
    {
        if (_showed)
        {
            listCurveLayout.gameObject.SetActive(_showed);
        }
        // 更改自己大小为展示选项的大小
        int option = _showed ? Mathf.Min(maxCount, options.Count) : 0;
        listCurveLayout.SizeAnimation(option, false, needAnimation);
        Vector2 sizeDelta = dropBtn.transform.rectTransform().sizeDelta;
        // For example, with 3 rows shown, childSize.y of 40 and _bottom of 10, the height is 62 +
        // 120 + 10 = 192. When the list is closed, the height is 62.
        sizeDelta.y = 62 + option * listCurveLayout.childSize.y + (option > 0 ? 1 : 0) * _bottom;
        dropBtn.transform.rectTransform().DOSizeDelta(sizeDelta, needAnimation ? listCurveLayout.sizeDuration : 0);
        SetColor();
    }
    
    void OnOptionClicked(int index)
    {
        _selectCallback?.Invoke(index);

        // Runs the callback first, then toggles, so the list closes after each selection.
        OnDropClicked();
    }
}
