/*
 * Flips an Image through sprites while the component is enabled. After a first wait of interval,
 * each sprite stays for interval divided by the sprite count; with 4 sprites and an interval of 1,
 * each shows for 0.25 s. With isRepeat it loops; otherwise it stops on the last sprite. Disabling
 * stops the animation and enabling starts it over.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI
{
    [RequireComponent(typeof(Image))]
    public class SimpleAnimator : MonoBehaviour
    {
        public Sprite[] sprites;
        public Image image;
        public bool isRepeat;
        public float interval;

        bool isActive;

        void OnEnable()
        {
            StartCoroutine(nameof(Animator));
        }

        void OnDisable()
        {
            StopAllCoroutines();
        }

        IEnumerator Animator()
        {
            yield return new WaitForSeconds(interval);

            if(sprites.Length == 0)
                yield break;

            var waitTime = interval / sprites.Length;
            var wait     = new WaitForSeconds(waitTime);
            var index    = 0;

            while(index < sprites.Length)
            {
                image.sprite = sprites[index++];
                yield return wait;

                if(index == sprites.Length && isRepeat)
                    index = 0;
            }
        }
    }
}
