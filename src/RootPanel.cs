/// <summary>
/// The root panels of the menu by page index of the snap scroll: the navigation tabs squad,
/// battle and news, then the shop.
/// </summary>
public enum RootPanel
{
    Squad = 0,
    Battle = 1,
    News = 2,
    Shop = 3
}
