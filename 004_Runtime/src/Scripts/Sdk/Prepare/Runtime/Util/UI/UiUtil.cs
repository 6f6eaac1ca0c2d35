/*
 * Small UI helpers: they show and hide a loading prefab under a parent, open a confirm dialog,
 * change an InputField's selection alpha, and clip its text.
 */
using System;
using BraroNia.Services.Accounts.ExtendGameCanvas;
using BraroNia.Services.Accounts.ExtendGameCanvas.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI
{
    public static class UiUtil
    {
        private const string uiLoadingPath = "AccountSdkPrefabs/ui_loading";
        /// <summary>
        /// Instantiates the loading prefab under parent. It then makes sure parent has a Canvas and
        /// a GraphicRaycaster, so that the window renders and UI raycasts reach it. destroyTime is
        /// handed to the window instance.
        /// </summary>
        public static void ShowLoadingWindow(Transform parent,float destroyTime = 3)
        {
            UIWindowLoading window = Resources.Load<UIWindowLoading>(uiLoadingPath);
            var ins = GameObject.Instantiate(window, parent);
            ins.destroyTime = destroyTime;

            parent.GetOrAddComponent<Canvas>();
            parent.GetOrAddComponent<GraphicRaycaster>();
        }

        /// <summary>
        /// Destroys the loading window found under parent. The loop is capped at five passes and
        /// stops early once no window is found.
        /// </summary>
        public static void HideLoadingWindow(Transform parent)
        {
            Transform child = FindLoadingWindow(parent);
            int deleteDisable = 5;
            while (parent != null && child != null && deleteDisable >0)
            { 
                deleteDisable--;
                GameObject.Destroy(child.gameObject);
                if (!FindLoadingWindow(parent))
                {
                    break;
                }
            }
            
        }

        private static Transform FindLoadingWindow(Transform parent)
        {
            // Passing true includes inactive children, so a hidden loading window is found as
            // well.
            UIWindowLoading loading = parent.GetComponentInChildren<UIWindowLoading>(true);
            return loading != null ? loading.transform : null;
        }

        public static UIWindowDialog ShowDialogWindow(Transform parent,string title,string content,Action onConfirm, Action onCancel, CommonUiUtil.DialogOption hideConfirmOrCancel = CommonUiUtil.DialogOption.Both)
        {
            // Every call passes a new GUID string as the dialog identifier, so repeated calls
            // never share one.
            return ExtendGameCanvasController.Instance.OpenConfirmDialog(parent, Guid.NewGuid().ToString(), title, content,
                onConfirm, onCancel, hideConfirmOrCancel);
        }

        /// <summary>
        /// Sets only the alpha to 0 and keeps the selection colour's RGB, so SetInputFieldVisible
        /// can bring it back to full alpha.
        /// </summary>
        public static void SetInputFieldInvisible(this InputField inputField)
        {
            inputField.selectionColor = new Color(inputField.selectionColor.r, inputField.selectionColor.g,
                inputField.selectionColor.b,0);
        }

        public static void SetInputFieldVisible(this InputField inputField)
        {
            inputField.selectionColor = new Color(inputField.selectionColor.r, inputField.selectionColor.g,
                inputField.selectionColor.b,1);
        }

        /// <summary>
        /// 强行限制 inputfield的长度。
        /// </summary>
        /// <param name="inputField"></param>
        /// <param name="data"></param>
        /// <param name="length"></param>
        public static void LimitInputFieldLength(InputField inputField,string data,byte length)
        {
            // length is a byte, so the limit is at most 255. Null, empty or short enough text
            // leaves the field unchanged. Example: "abcdef" with a limit of 4 becomes "abcd".
            if (string.IsNullOrEmpty(data) || data.Length <= length)
            {
                return;
            }

            inputField.text = data.Substring(0,length);
        }
        
        /// <summary>
        /// Returns the existing component of type T, or adds one to the GameObject if none is
        /// found.
        /// </summary>
        public static T GetOrAddComponent<T>(this Transform transform) where T : Component {
            T component = transform.GetComponent<T>();
            if (component == null) {
                component = transform.gameObject.AddComponent<T>();
            }
            return component;
        }

    }
}
