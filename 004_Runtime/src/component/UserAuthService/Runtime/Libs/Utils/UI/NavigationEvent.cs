/*
 * The navigation inputs a view can handle in OnEvent, as routed by ViewManager.
 */
namespace BraroNia.Services.Accounts.Utils.UI
{
	public enum NavigationEvent
	{
		Back = 0,
		Home = 1,
		Click = 2,
		Left = 3,
		Right = 4,
		Up = 5,
		Down = 6
	}
}
