/*
 * Destroys its GameObject d_time seconds after OnTaken (300 by default) unless CancelDestroy runs
 * first. Both methods refer to DoDestory by its name string.
 */
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils.UI
{
    public class AccountServiceAutoDestroy : MonoBehaviour
    {
        public float d_time = 60*5;

        void Start()
        {

        }

        private void DoDestory()
        {
            Destroy(this.gameObject);
        }

        public void OnTaken()
        {
            this.Invoke("DoDestory", this.d_time);
        }

        public void CancelDestroy()
        {
            this.CancelInvoke("DoDestory");
        }
    }
}
