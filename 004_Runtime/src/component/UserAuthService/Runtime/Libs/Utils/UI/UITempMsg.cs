/*
 * Shows a toast that slides across the canvas. ShowTmpMsg instantiates the cached temp_message
 * prefab under the given transform and calls ShowMsg. ShowMsg sets the text and runs ShowUI, which
 * moves the panel from off-screen on the right to past the left edge.
 */
using System.Collections;
using BraroNia.Common.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI
{
    public class UITempMsg : MonoBehaviour
    {
        const string prefabPath = "AccountSdkPrefabs/temp_message";
        public Text text;
        private static GameObject prefab;

        public static void ShowTmpMsg(Transform canvas, string msg, float seconds)
        {
            if(prefab == null)
            {
                // The prefab is loaded once and kept in the static field for later calls; it must
                // carry a UITempMsg component.
                prefab = Resources.Load<GameObject>(prefabPath);
            }
            var go = Instantiate(prefab);
            go.AddComponent<AccountServiceAutoDestroy>();
            go.transform.SetParent(canvas);
            go.transform.localPosition = Vector3.zero;
            // A null message leaves the instance in place with no text and no movement.
            if (msg != null)
            {
                go.GetComponent<UITempMsg>().ShowMsg(msg, seconds);
            }
        }

        public void ShowMsg(string msg, float seconds)
        {
            text.text = LocalizeManager.RebuildArgs(LocalizeManager.PassTerm(msg), msg);
            StartCoroutine(ShowUI(seconds));
        }

        //显示UI动作
        IEnumerator ShowUI(float stayTime, float movingTime = 0.25f)
        {
            RectTransform rect = transform.GetComponent<RectTransform>();
            // 立即刷新，以获取文字宽度
            LayoutRebuilder.ForceRebuildLayoutImmediate(text.rectTransform);
            // 设置size为固定,+40 是两边缓冲的间距
            rect.sizeDelta = new Vector2(text.rectTransform.sizeDelta.x + 40, rect.sizeDelta.y);
            var startX = Screen.width + rect.sizeDelta.x;
            var endX = -startX / 2;
            var startY = -300;
            float speed;
            // The per-frame step is Time.deltaTime*60*speed, which makes the speed
            // 2*startX/(movingTime+stayTime) units per second. The path is 1.5*startX long, so the
            // slide takes 0.75 of that total time; for stayTime 2 that is 0.75*2.25, about 1.69 s.
            speed = startX * 2 / (movingTime + stayTime) / (1.0f * 60);
            var pos = new Vector2(startX, startY);

            rect.anchoredPosition = pos;

            var waitForEndOfFrame = new WaitForEndOfFrame();
            yield return waitForEndOfFrame;
            while(pos.x > endX)
            {
                pos.x = pos.x - (Time.deltaTime*60 * speed);
                rect.anchoredPosition = pos;
                yield return waitForEndOfFrame;
            }
            // Snaps to endX, since the last step usually overshoots it.
            pos.x = endX;
            rect.anchoredPosition = pos;
        }
    }
}
