/*
 * Names the commands a menu item can pass, including page navigation.
 */
namespace Dalledor.Soft.Kanba
{
	public enum MenuItemCommandParameter
	{
		Copy,
		Refresh,
		AddToFavorites,
		RemoveFavorites,
		ViewLZ,
		Top,
		ReadTopic,
		StopRead,
		OpenTopic,

		FirstPage,
		PrvPage,
		NextPage,
		LastPage,
	}
}
