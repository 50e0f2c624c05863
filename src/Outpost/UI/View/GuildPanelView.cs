/*
 * Declares a root panel view that adds nothing to RootPanelView.
 */
namespace Pellabex.Outpost.UI.View
{
	public class GuildPanelView : RootPanelView
	{
	}
}
