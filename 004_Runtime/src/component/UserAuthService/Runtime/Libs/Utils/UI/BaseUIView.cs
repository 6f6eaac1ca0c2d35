/*
 * Base class for views managed by ViewManager. The Active setter shows or hides the GameObject and
 * calls InitView once, on the first activation. Awake hides the object at startup. HideView
 * removes the view from ViewManager, which deactivates it.
 */
using UnityEngine;
namespace BraroNia.Services.Accounts.Utils.UI
{
	public partial class BaseUIView : MonoBehaviour, IView
	{
		private bool _active = false;

		protected bool hasInitView;

		public virtual bool Active
		{
			get
			{
				return _active;
			}
			set
			{
				if (value != _active)
				{
					_active = value;
					base.gameObject.SetActive(_active);
					if (_active)
					{
						if (!hasInitView)
						{
							InitView();
							hasInitView = true;
						}
					}
				}
			}
		}

		public virtual void Awake()
		{
			base.gameObject.SetActive(false);
		}

		public virtual void InitView()
		{
		}

		public virtual void ShowView(params object[] objects)
		{
		}

		public virtual void HideView(params object[] objects)
		{
			ViewManager.RemoveView(this);
		}

		public virtual bool OnEvent(NavigationEvent navigationEvent)
		{
			return false;
		}
	}
}
