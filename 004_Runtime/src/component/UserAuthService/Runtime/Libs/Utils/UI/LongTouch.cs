/*
 * Reports press-and-hold on a Button through onLongTouch. OnPointerDown restarts the Touching
 * coroutine. One frame later the coroutine sets longTouched and raises onLongTouch(true) every
 * frame while the pointer stays down. OnPointerUp clears the flags, stops the coroutine and always
 * raises onLongTouch(false), even after a tap too short to have sent true.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BraroNia.Services.Accounts.Utils.UI
{
    [RequireComponent(typeof(Button))]
    public partial class LongTouch : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        
        public Action<bool> onLongTouch;
        private float longTouchTime = 0f;
        private bool longTouched = false;
        private Coroutine touching;

        public void OnPointerDown(PointerEventData eventData)
        {
            // Stopping the earlier coroutine keeps two loops from raising the callback twice per
            // frame.
            if(touching != null)
            {
                StopCoroutine(touching);
            }
            
            touching = StartCoroutine(Touching());
        }
        
        IEnumerator Touching()
        {
            while(longTouchTime < 1000f)
            {
                longTouchTime += Time.deltaTime;
                yield return null;
                
                longTouched = true;
                
                while(longTouched)
                {
                    onLongTouch?.Invoke(true);
                    yield return null;
                    
                }
            }
            
        }
        
        public void OnPointerUp(PointerEventData eventData)
        {
            longTouchTime = 0;
            longTouched = false;
            
            if(touching != null)
            {
                StopCoroutine(touching);
                touching = null;
            }
            
            if(onLongTouch != null)
            {
                onLongTouch(false);
            }
            
        }
    }
}
