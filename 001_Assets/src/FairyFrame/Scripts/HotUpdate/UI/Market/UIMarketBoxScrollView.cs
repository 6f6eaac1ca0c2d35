/*
 * At Start, each Button directly under the first child is wired to Select with its own child
 * index. Changes to selectedIndex are forwarded to the callbacks registered through
 * OnSelectionChanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// 商店宝箱选择：第一个子物体下排着各个宝箱，点哪个就选中哪个并通知监听者
public class UIMarketBoxScrollView : MonoBehaviour
{
    public int selectedIndex;

    private Action<int> _onSelectionChanged;

    private void Start()
    {
        var list = transform.GetChild(0);
        for (var i = 0; i < list.childCount; i++)
        {
            // A for-loop variable is shared across iterations, so this copy lets each listener
            // capture its own index.
            var index = i;
            if (list.GetChild(i).TryGetComponent<Button>(out var button))
                button.onClick.AddListener(() => Select(index));
        }
    }

    public void OnSelectionChanged(Action<int> callback)
    {
        _onSelectionChanged += callback;
    }

    public void Select(int index)
    {
        // Reselecting the current index does nothing, so with selectedIndex at 0 a first click on
        // box 0 fires no callback.
        if (index == selectedIndex) return;
        selectedIndex = index;
        _onSelectionChanged?.Invoke(index);
    }
}
