/*
 * Shows short queued messages, each made of text and an optional sprite, one at a time. OnActivate
 * only enqueues a message and makes the panel visible. Update dequeues the next message whenever
 * bShowing is false, lays it out over the next two frames, and schedules a hide after lifeTime.
 * OnDeactivateComplete clears bShowing so the next message can start, and it only finishes the
 * base deactivation once the queue is empty.
 */
using System.Collections.Generic;
using Skywalker;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;


public class UIInfoPanel : UIPanel
{
    [HideInInspector]
    public bool bShowing;
    public float lifeTime = 3;
    protected Text text;
    [SerializeField]
    protected Image image;
    protected Vector3 dir;
    protected Queue<KeyValuePair<string, Sprite>> infoQueue = new Queue<KeyValuePair<string, Sprite>>();
    
    public override void OnActivate(params object[] objs)
    {
        if(objs.Length == 0)
        {
            return;
        }
        string str = objs[0] as string;
        Sprite sprite = null;
        if(objs.Length > 1)
        {
            sprite = objs[1] as Sprite;
        }
        if (str == null)
        {
            return;
        }
        transform.SetAsLastSibling();    
        infoQueue.Enqueue(new KeyValuePair<string, Sprite>(str, sprite));
        bActive = true;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        // Nothing is dequeued during the first 0.5s after a level loads, so messages queued then
        // wait in the queue.
        if(Time.timeSinceLevelLoad < 0.5f)
        {
            return;
        }
        if(infoQueue == null)
        {
            infoQueue = new Queue<KeyValuePair<string, Sprite>>();
        }
        if (!bShowing && infoQueue.Count > 0)
        {
            bShowing = true;
            KeyValuePair<string, Sprite> kv = infoQueue.Dequeue();
            if(!text)
            {
                text = GetComponentInChildren<Text>();
            }
            if(kv.Value != null)
            {
                image.sprite = kv.Value;
                image.gameObject.SetActive(true);
            }else if(image)
            {
                image.gameObject.SetActive(false);
            }
            text.text = kv.Key;
            // The height is read one frame after the text is set. The first time, dir is taken
            // from MoveVector. For dir (0,1) and a height of 80, MoveVector becomes (0,80), or
            // (0,130) during a cutscene.
            UpdateEx.NextFrameRun(() => {
                if(dir == default)
                {
                    dir = MoveVector;
                }
                MoveVector = dir * GetComponent<RectTransform>().sizeDelta.y;
                if (CutsceneManager.Instance.bOnCutscene)
                {
                    MoveVector += dir * 50;
                }
                UpdateEx.NextFrameRun(() => {
                    base.OnActivate(kv);
                    bActive = false;
                });
            });
            UpdateEx.DelayRun(lifeTime, () => {
                // Whitespace is stripped from both sides before comparing. The timed hide only
                // happens if the text still shows this message. bActive is set back to true first,
                // because it was cleared after activation.
                if (Regex.Replace(text.text, @"\s+", string.Empty) == Regex.Replace(kv.Key, @"\s+", string.Empty))
                {
                    bActive = true;
                    SetActive(false);
                }
            });
        }
    }

    protected override void OnDeactivateComplete()
    {
        bShowing = false;
        if (infoQueue.Count <= 0)
        {
            base.OnDeactivateComplete();
        }
    }
}
