/*
 * Keeps a static stack of shown views and a static list of persistent views. Only the top of the
 * stack is active. PushView hides the current top before showing the new view, and PopView hides
 * the popped view and shows the one beneath it. RunNavigationEvent offers an event to the top view
 * first, then to each persistent view in the order it was added, and stops at the first one that
 * returns true.
 */
using System.Collections.Generic;

namespace BraroNia.Services.Accounts.Utils.UI
{
	public class ViewManager
	{
		private static Stack<IView> ShowingViews;

		private static IList<IView> PersistViews;

		static ViewManager()
		{
			ShowingViews = new Stack<IView>(3);
			PersistViews = new List<IView>();
		}

		public static void PushView(IView view)
		{
			IView topView = PeekView();
			if (topView != null)
			{
				topView.Active = false;
			}
			ShowingViews.Push(view);
			view.Active = true;
		}

		public static IView PopView()
		{
			if (ShowingViews.Count == 0)
			{
				return null;
			}
			IView poppedView = ShowingViews.Pop();
			poppedView.Active = false;
			IView topView = PeekView();
			if (topView != null)
			{
				topView.Active = true;
			}
			return poppedView;
		}

		public static IView PeekView()
		{
			if (ShowingViews.Count == 0)
			{
				return null;
			}
			return ShowingViews.Peek();
		}

		/// <summary>
		/// Removes every occurrence of the view at any depth and keeps the other views in order:
		/// for a stack A, B, C with C on top, removing B leaves A, C. Unlike PopView, it does not
		/// activate any view afterwards.
		/// </summary>
		public static void RemoveView(IView view)
		{
			if (ShowingViews.Count != 0)
			{
				Stack<IView> keptViews = new Stack<IView>(ShowingViews.Count);
				while (ShowingViews.Count > 0)
				{
					IView shownView = ShowingViews.Pop();
					if (shownView == view)
					{
						shownView.Active = false;
					}
					else
					{
						keptViews.Push(shownView);
					}
				}
				while (keptViews.Count > 0)
				{
					ShowingViews.Push(keptViews.Pop());
				}
			}
		}

		public static bool ExistPersistView(IView view)
		{
			foreach (IView current in PersistViews)
			{
				if (current == view)
				{
					return true;
				}
			}
			return false;
		}

		public static void AddPersistView(IView view)
		{
			PersistViews.Add(view);
		}

		public static void RemovePersistView(IView view)
		{
			PersistViews.Remove(view);
		}

		public static bool RunNavigationEvent(NavigationEvent navigationEvent)
		{
			if (ShowingViews.Count > 0 && ShowingViews.Peek().OnEvent(navigationEvent))
			{
				return true;
			}
			using (IEnumerator<IView> enumerator = PersistViews.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IView persistView = enumerator.Current;
					if (persistView.OnEvent(navigationEvent))
					{
						return true;
					}
				}
			}
			return false;
		}

		public static bool IsViewStackEmpty()
		{
			return ShowingViews == null || ShowingViews.Count <= 0;
		}
	}
}
