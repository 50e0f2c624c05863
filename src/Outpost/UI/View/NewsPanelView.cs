/*
 * The news root panel. Each time it gains focus it disables itself and requests "news" from
 * WebServiceManager. OnNewsComplete rebuilds the top carousel and the item list only when the raw
 * response text differs from the previous one. Read state lives in PlayerPrefs under "news:<Id>"
 * and drives the per-item and overall rooster counts. Selecting an item or the top entry opens a
 * detail view that hides the list and locks the carousel buttons until it is closed.
 */
using System;
using System.Collections.Generic;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Rooster;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Net;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class NewsPanelView : RootPanelView
    {
        #region Constant Variables

        /// <summary>
        /// Event name dispatched by OpenNews, carrying the opened item's Id.
        /// </summary>
        public const string EventOpen = "NewsPanelView.Open";

        #endregion

        #region Editor Variables

        [SerializeField] private TMP_Text headerText;
        [SerializeField] private TMP_Text topTitleText;
        [SerializeField] private Image topImage;
        [SerializeField] private Button prevButton;
        [SerializeField] private Button nextButton;
        [SerializeField] private Button topActionButton;
        [SerializeField] private TMP_Text topActionButtonText;

        [SerializeField] private GameObject newsItemPrefabGameObject;
        [SerializeField] private Transform newsItemContainer;

        [SerializeField] private GameObject newsInfoGameObject;
        [SerializeField] private Button newsInfoCloseButton;
        [SerializeField] private TMP_Text newsInfoCategoryText;
        [SerializeField] private TMP_Text newsInfoDateText;
        [SerializeField] private TMP_Text newsInfoTitleText;
        [SerializeField] private TMP_Text newsInfoContentText;
        [SerializeField] private Button newsInfoActionButton;
        [SerializeField] private TMP_Text newsInfoActionButtonText;

        #endregion

        #region Local Variables

        /// <summary>
        /// Raw text of the last handled response; an identical response skips the rebuild, which
        /// keeps the carousel position and the built items.
        /// </summary>
        private string lastResponseData;

        private readonly List<NewsItemView> newsItemViews = new List<NewsItemView>();

        /// <summary>
        /// Last received news array, indexed by topNewsIndex for the carousel and by openNewsIndex
        /// for the detail view; item views hold their position in it as Index.
        /// </summary>
        private NewsData[] news;
        private uint topNewsIndex;
        /// <summary>
        /// Index into news of the entry shown in the detail view, read by
        /// NewsInfoActionButtonClick.
        /// </summary>
        private uint openNewsIndex;

        #endregion

        #region BaseUIView

        /// <summary>
        /// Sets the fixed locale texts, then starts empty; content arrives on the first focus
        /// through Refresh.
        /// </summary>
        public override void Init(string id, Parzival.UI.View.BaseUIView parent)
        {
            base.Init(id, parent);

            headerText.ApplyLocaleId("news_panel_header");
            topActionButtonText.ApplyLocaleId("news_top_action_button");
            newsInfoActionButtonText.ApplyLocaleId("news_info_action_button");

            Clean();
        }

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);

            // The carousel buttons are usable only once a non-empty news array has arrived.
            prevButton.interactable = news != null && news.Length > 0;
            nextButton.interactable = news != null && news.Length > 0;
            topActionButton.interactable = news != null && news.Length > 0;
            newsInfoCloseButton.interactable = true;
            newsInfoActionButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);

            prevButton.interactable = false;
            nextButton.interactable = false;
            topActionButton.interactable = false;
            newsInfoCloseButton.interactable = false;
            newsInfoActionButton.interactable = false;
        }

        /// <summary>
        /// Every focus-in triggers a new request; unchanged responses are cheap because
        /// OnNewsComplete then only re-enables the panel.
        /// </summary>
        protected override void OnFocusIn()
        {
            base.OnFocusIn();

            Refresh();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets the panel to an empty state: each item view is detached from the child list
        /// before being destroyed, the list is cleared, the detail view is hidden and blanked, and
        /// the carousel goes back to index 0.
        /// </summary>
        private void Clean()
        {
            topTitleText.text = string.Empty;
            topImage.gameObject.SetActive(false);

            foreach (var newsItemView in newsItemViews)
            {
                RemoveChildrenUIView(newsItemView);
                newsItemView.SafeDestroy();
            }


            newsItemViews.Clear();

            newsInfoGameObject.gameObject.SetActive(false);

            newsInfoCategoryText.text = string.Empty;
            newsInfoDateText.text = string.Empty;
            newsInfoTitleText.text = string.Empty;
            newsInfoContentText.text = string.Empty;

            topNewsIndex = 0;
        }

        /// <summary>
        /// Disabling first blocks input during the request; OnNewsComplete calls Enable again once
        /// news has arrived.
        /// </summary>
        private void Refresh()
        {
            Disable();

            WebServiceManager.Shared.Request("news", OnNewsComplete);
        }

        private void OnNewsComplete(BestHTTP.HTTPRequest request, object data, string stringData, object extraData)
        {
            var newsResponse = data as NewsResponse;

            if (newsResponse == null)
            {
                return;
            }

            // news is reassigned before the text comparison, so an unchanged response still
            // replaces the array.
            news = newsResponse.News;
            if (news == null || news.Length == 0)
            {
                return;
            }

            // With identical text the built views stay, and only input is re-enabled.
            if (stringData == lastResponseData)
            {
                Enable();
                return;
            }

            lastResponseData = stringData;

            // Clean must run before RefreshTopNews because it resets topNewsIndex to 0 and clears
            // the top title and image.
            Clean();

            RefreshTopNews();
            var index = 0;
            var newCount = 0;
            foreach (var newsData in news)
            {
                // An item without a PlayerPrefs key has never been opened. Example: 5 items with 2
                // opened set three item roosters to 1, two to 0, and the "news" rooster to 3.
                if (!PlayerPrefs.HasKey($"news:{newsData.Id}"))
                {
                    RoosterManager.UpdateRooster($"news:{newsData.Id}", 1);
                    newCount++;
                }
                else
                {
                    RoosterManager.UpdateRooster($"news:{newsData.Id}", 0);
                }

                // Each item is instantiated from the prefab under newsItemContainer and registered
                // as a child view, which Clean later detaches.
                var newsItemView = UnityObjectUtils.InstantiateGameObjectWithComponent<NewsItemView>(newsItemPrefabGameObject, "NewsItemView", newsItemContainer, false);
                AddChildrenUIView(newsItemView);

                newsItemViews.Add(newsItemView);

                // Subscribing before Init, with index++ giving 0, 1, 2 in array order, lets
                // NewsItemViewOnSelected map a click back to news[source.Index].
                newsItemView.Selected += NewsItemViewOnSelected;
                newsItemView.Init(newsItemView.gameObject.name, this, (uint) index++, newsData);
            }

            // The "news" rooster total counts only the unopened items of this response.
            RoosterManager.UpdateRooster("news", newCount);
            // The list is shown again because Clean hid the detail view and OpenNews may have
            // hidden the container.
            newsItemContainer.gameObject.SetActive(true);

            Enable();
        }

        private void RefreshTopNews()
        {
            var newsData = news[topNewsIndex];
            topTitleText.ApplyLiteral(GetNewsTitle(newsData));

            topImage.gameObject.SetActive(false);
            // The top image is hidden until the LargeImage download succeeds; entries without one
            // show no image.
            if (!string.IsNullOrEmpty(newsData.LargeImage))
            {
                UnityObjectUtils.LoadWithBestHTTP(string.Format("{0}/{1}", Model.Config.ConfigManager.Config.StaticBaseUri, newsData.LargeImage), LargeImageTextureLoadad);
            }
        }

        /// <summary>
        /// On failure the top image simply stays hidden.
        /// </summary>
        private void LargeImageTextureLoadad(bool success, object data)
        {
            if (!success)
            {
                return;
            }

            var texture = new Texture2D(0, 0);
            texture.LoadImage(data as byte[]);
            UIUtils.SetSpriteImage(topImage, texture);
            topImage.gameObject.SetActive(true);
        }

        private void OpenNews(uint newsIndex)
        {
            // newsIndex comes from an item's Index or from topNewsIndex, both within the current
            // news array.
            var newsData = news[newsIndex];

            // Only the first opening records the key, saves PlayerPrefs, zeroes that item's
            // rooster and calls ConsumeRooster on "news"; later openings skip all of this.
            if (!PlayerPrefs.HasKey($"news:{newsData.Id}"))
            {
                PlayerPrefs.SetInt($"news:{newsData.Id}", 1);
                PlayerPrefs.Save();

                RoosterManager.UpdateRooster($"news:{newsData.Id}", 0);
                RoosterManager.ConsumeRooster("news");
            }

            openNewsIndex = newsIndex;

            newsInfoCategoryText.ApplyLocaleId(newsData.CategoryLocaleId);
            newsInfoDateText.ApplyLiteral(newsData.Date);
            newsInfoTitleText.ApplyLiteral(GetNewsTitle(newsData));
            newsInfoContentText.ApplyLiteral(GetNewsContent(newsData));
            newsInfoActionButton.gameObject.SetActive(!string.IsNullOrEmpty(newsData.Link) || !string.IsNullOrEmpty(newsData.DLS));
            newsInfoGameObject.SetActive(true);
            newsItemContainer.gameObject.SetActive(false);

            // The carousel buttons stay locked while the detail view is open; CloseButtonClick
            // restores them with the same rule as Enable.
            prevButton.interactable = false;
            nextButton.interactable = false;
            topActionButton.interactable = false;

            // Listeners receive the opened item's Id under EventOpen.
            EventManager.Dispatch(this, EventOpen, newsData.Id);
        }

        #endregion

        #region Event

        private void NewsItemViewOnSelected(NewsItemView source)
        {
            OpenNews(source.Index);
        }

        [UsedImplicitly]
        public void PrevButtonClick()
        {
            if (!Active)
            {
                return;
            }

            // No cycling happens when news has not arrived or holds a single item.
            if (news == null || news.Length == 1 || news.Length == 1)
            {
                return;
            }

            // The index wraps: with 4 items, Prev from 0 goes to 3, and Next below goes from 3 to
            // 0.
            if (topNewsIndex == 0)
            {
                topNewsIndex = (uint) (news.Length - 1);
            }
            else
            {
                topNewsIndex--;
            }

            RefreshTopNews();
        }

        [UsedImplicitly]
        public void NextButtonClick()
        {
            if (!Active)
            {
                return;
            }


            if (news == null || news.Length == 1 || news.Length == 1)
            {
                return;
            }

            if (topNewsIndex == news.Length - 1)
            {
                topNewsIndex = 0;
            }
            else
            {
                topNewsIndex++;
            }

            RefreshTopNews();
        }

        [UsedImplicitly]
        public void TopActionButtonClick()
        {
            if (!Active)
            {
                return;
            }

            OpenNews(topNewsIndex);
        }

        [UsedImplicitly]
        public void CloseButtonClick()
        {
            if (!Active)
            {
                return;
            }

            newsInfoGameObject.SetActive(false);
            newsItemContainer.gameObject.SetActive(true);

            prevButton.interactable = news != null && news.Length > 0;
            nextButton.interactable = news != null && news.Length > 0;
            topActionButton.interactable = news != null && news.Length > 0;
        }

        [UsedImplicitly]
        public void NewsInfoActionButtonClick()
        {
            if (!Active)
            {
                return;
            }

            // openNewsIndex was set by the last OpenNews, so the action matches the item shown in
            // the detail view.
            var newsData = news[openNewsIndex];
            RunAction(newsData);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Picks the title field for the current language id; any id not listed, English included,
        /// falls back to TitleEn.
        /// </summary>
        public static string GetNewsTitle(NewsData newsData)
        {
            switch (LocalisationManager.CurrentLanguageId)
            {
                case "Es":
                    return newsData.TitleEs;
                case "Fr":
                    return newsData.TitleFr;
                case "De":
                    return newsData.TitleDe;
                case "It":
                    return newsData.TitleIt;
                case "Tr":
                    return newsData.TitleTr;
                case "Ru":
                    return newsData.TitleRu;
                case "Pt":
                    return newsData.TitlePt;
                case "Ko":
                    return newsData.TitleKo;
                case "Ja":
                    return newsData.TitleJa;
                case "ZhSi":
                    return newsData.TitleZhSi;
                case "ZhTr":
                    return newsData.TitleZhTr;
                default:
                    return newsData.TitleEn;
            }
        }

        /// <summary>
        /// Uses the same language mapping as GetNewsTitle, over the content fields.
        /// </summary>
        public static string GetNewsContent(NewsData newsData)
        {
            switch (LocalisationManager.CurrentLanguageId)
            {
                case "Es":
                    return newsData.ContentEs;
                case "Fr":
                    return newsData.ContentFr;
                case "De":
                    return newsData.ContentDe;
                case "It":
                    return newsData.ContentIt;
                case "Tr":
                    return newsData.ContentTr;
                case "Ru":
                    return newsData.ContentRu;
                case "Pt":
                    return newsData.ContentPt;
                case "Ko":
                    return newsData.ContentKo;
                case "Ja":
                    return newsData.ContentJa;
                case "ZhSi":
                    return newsData.ContentZhSi;
                case "ZhTr":
                    return newsData.ContentZhTr;
                default:
                    return newsData.ContentEn;
            }
        }

        /// <summary>
        /// Only Link is opened, through Application.OpenURL; an entry without a Link does nothing
        /// here.
        /// </summary>
        public static void RunAction(NewsData newsData)
        {
            if (!string.IsNullOrEmpty(newsData.Link))
            {
                Application.OpenURL(newsData.Link);
            }
        }

        #endregion
    }
}
