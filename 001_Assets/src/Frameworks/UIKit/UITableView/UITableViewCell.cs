/*
 * Table view cell component that caches its RectTransform and reports its world rectangle through
 * WorldRect. Its reuse identifier, auto-resize flag, life cycle and optional index can be set only
 * from inside its own assembly.
 */
using UIKit.Helper;
using UnityEngine;

namespace UIKit
{
	public class UITableViewCell : BaseMonoBehaviour
	{
		public RectTransform _rectTransform;
		public RectTransform rectTransform
		{
			get
			{
				if (_rectTransform != null)
				{
					return _rectTransform;
				}
				_rectTransform = (RectTransform)transform;
				return _rectTransform;
			}
		}

		public string reuseIdentifier { get; internal set; }
        public bool isAutoResize { get; internal set; }
        public UITableViewCellLifeCycle lifeCycle { get; internal set; }
        public int? index { get; internal set; }

        public Rect worldRect => rectTransform.WorldRect();

    }
}
