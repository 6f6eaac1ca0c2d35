/*
 * The contract ViewManager uses to toggle a view, show or hide it, and pass it navigation events.
 */
namespace BraroNia.Services.Accounts.Utils.UI
{
	public interface IView
	{
		bool Active
		{
			get;
			set;
		}

		void ShowView(params object[] objects);

		void HideView(params object[] objects);

		bool OnEvent(NavigationEvent navigationEvent);
	}
}
