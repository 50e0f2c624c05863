/*
 * The outpost root view, reachable through the static Instance set in Awake. Initialisation waits
 * for AppUser: LateAwake runs Init at once if AppUser.Instance exists, otherwise on the first
 * AppUser.Instanced event. Init registers the eight panels as children and initialises them with
 * this view as parent. It also routes reward force and open events to UIManager's reward panel,
 * and follows the snap scroll rect, keeping RootPanelIndex current and rebroadcasting snaps
 * through EventManager. OnDestroy removes every subscription made here.
 */
using UnityEngine;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Scroll;
using Pellabex.Parzival.UI.View;
using Pellabex.Outpost.Rewards;
using Pellabex.Outpost.UI.View;
using BestHTTP;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;

public class OutpostView : BaseUIView
{
    [SerializeField] private SnapScrollRect snapScrollRect;
    [SerializeField] private UserCurrencyPanelView userCurrencyPanelView;
    [SerializeField] private UserInfoPanelView userInfoPanelView;
    [SerializeField] private NavigationBarPanelView navigationBarPanelView;
    [SerializeField] private ShopPanelView shopPanelView;
    [SerializeField] private SquadPanelView squadPanelView;
    [SerializeField] private MainMenuPanelView mainMenuPanelView;
    [SerializeField] private GuildPanelView guildPanelView;
    [SerializeField] private NewsPanelView newsPanelView;

    public static OutpostView Instance;
    /// <summary>
    /// Index of the root panel the snap scroll rect is on or heading to; it is set at snap start,
    /// not only when the snap finishes.
    /// </summary>
    public static int RootPanelIndex { get; private set; }


    protected override void Awake()
    {
        base.Awake();

        Instance = this;
    }

    protected override void LateAwake()
    {
        var appUser = AppUser.Instance;
        if (appUser != null)
        {
            Init(gameObject.name, null);
            return;
        }

        AppUser.Instanced += AppUserOnInstanced;
    }

    /// <summary>
    /// The handler removes itself first, so Init runs only once even if AppUser is instanced again.
    /// </summary>
    private void AppUserOnInstanced(AppUser previousAppUser, AppUser appUser)
    {
        AppUser.Instanced -= AppUserOnInstanced;

        Init(gameObject.name, null);
    }

    public override void Init(string id, BaseUIView parent)
    {
        base.Init(id, parent);

        // All panels are registered as children before any of them is initialised, each with this
        // view as parent.
        AddChildrenUIView(userCurrencyPanelView);
        AddChildrenUIView(userInfoPanelView);
        AddChildrenUIView(navigationBarPanelView);
        AddChildrenUIView(shopPanelView);
        AddChildrenUIView(squadPanelView);
        AddChildrenUIView(mainMenuPanelView);
        AddChildrenUIView(guildPanelView);
        AddChildrenUIView(newsPanelView);

        userCurrencyPanelView.Init(userCurrencyPanelView.name, this);
        userInfoPanelView.Init(userInfoPanelView.name, this);
        navigationBarPanelView.Init(navigationBarPanelView.name, this);
        shopPanelView.Init(shopPanelView.name, this);
        squadPanelView.Init(squadPanelView.name, this);
        mainMenuPanelView.Init(mainMenuPanelView.name, this);
        guildPanelView.Init(guildPanelView.name, this);
        newsPanelView.Init(newsPanelView.name, this);

        RewardManager.RewardForce += RewardManagerOnRewardForce;
        RewardManager.RewardOpen += RewardManagerOnRewardOpen;

        snapScrollRect.SnapStart += SnapScrollRectOnSnapStart;
        snapScrollRect.SnapEnd += SnapScrollRectOnSnapEnd;

        // Starts at the Battle entry of RootPanel before any snap has been reported.
        RootPanelIndex = (int) RootPanel.Battle;
    }


    #region Event Manager

    public const string EventPanelSnapStart = "OutpostView.PanelSnapStart";
    public const string EventPanelSnapEnd = "OutpostView.PanelSnapEnd";

    #endregion

    #region Public Methods

    public void GoToRootPanel(RootPanel panel)
    {
        GoToRootPanel((int) panel);
    }

    /// <summary>
    /// Setting ItemIndex only on a change leaves the scroll rect untouched when that panel is
    /// already selected.
    /// </summary>
    public void GoToRootPanel(int panelIndex)
    {
        if (snapScrollRect.ItemIndex != panelIndex)
        {
            snapScrollRect.ItemIndex = panelIndex;
        }
    }

    #endregion

    #region Rewards

    private void RewardManagerOnRewardForce(RewardForceResponse rewardForceResponse, Reward reward)
    {
        // Both reward paths pass the response's RewardContent, together with the reward, to the
        // same UIManager panel.
        UIManager.ShowRewardOpenPanel(rewardForceResponse.RewardContent, reward);
    }

    private void RewardManagerOnRewardOpen(RewardOpenResponse rewardOpenResponse, Reward reward)
    {
        UIManager.ShowRewardOpenPanel(rewardOpenResponse.RewardContent, reward);
    }

    #endregion

    #region SnapScrollRect

    private void SnapScrollRectOnSnapStart(int oldItemIndex, int newItemIndex)
    {
        // Updated when the snap begins, so RootPanelIndex already reports the destination while
        // scrolling.
        RootPanelIndex = newItemIndex;

        EventManager.Dispatch(null, EventPanelSnapStart, oldItemIndex, newItemIndex);
    }

    private void SnapScrollRectOnSnapEnd(int itemIndex)
    {
        RootPanelIndex = itemIndex;

        EventManager.Dispatch(null, EventPanelSnapEnd, itemIndex);
    }

    #endregion


    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removing AppUserOnInstanced here covers the case where AppUser never became available;
        // removing a handler that is not subscribed does nothing.
        AppUser.Instanced -= AppUserOnInstanced;
        RewardManager.RewardForce -= RewardManagerOnRewardForce;
        RewardManager.RewardOpen -= RewardManagerOnRewardOpen;

        snapScrollRect.SnapStart -= SnapScrollRectOnSnapStart;
        snapScrollRect.SnapEnd -= SnapScrollRectOnSnapEnd;
    }
}
