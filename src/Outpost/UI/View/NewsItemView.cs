/*
 * A single news entry in the news list. Init stores its index and NewsData, shows the localised
 * title and content cut to 80 characters, starts an async load of the small image, and binds the
 * rooster view to the "news:<Id>" key that NewsPanelView updates. Clicking the main button raises
 * Selected, which NewsPanelView uses to open the detail view by Index. The action button goes
 * straight to NewsPanelView.RunAction.
 */
using System;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Net;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class NewsItemView : BaseUIView
    {
        #region Editor Variables

        [SerializeField] private Image image;
        [SerializeField] private Button button;
        [SerializeField] private Button actionButton;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private RoosterView roosterView;

        #endregion

        #region Public Variables

        public delegate void SelectedEventHandler(NewsItemView source);

        public event SelectedEventHandler Selected;

        public uint Index { get; private set; }
        public NewsData NewsData { get; private set; }

        #endregion

        #region Public Methods

        public void Init(string id, BaseUIView parent, uint index, NewsData newsData)
        {
            base.Init(id, parent);

            Index = index;
            NewsData = newsData;

            // Content
            var newsContent = NewsPanelView.GetNewsContent(NewsData);
            // Example: 120 characters of content become the first 80 plus "...", 83 characters in
            // all; 80 or fewer are shown whole.
            if (newsContent.Length > 80)
            {
                newsContent = $"{newsContent.Substring(0, 80)}...";
            }

            titleText.ApplyLiteral(NewsPanelView.GetNewsTitle(NewsData));
            contentText.ApplyLiteral(newsContent);

            // Image
            image.gameObject.SetActive(false);
            // The image stays hidden unless a SmallImage path is set and its download succeeds;
            // the URL is the configured static base URI, a slash, then the path.
            if (!string.IsNullOrEmpty(newsData.SmallImage))
            {
                UnityObjectUtils.LoadWithBestHTTP(string.Format("{0}/{1}", Model.Config.ConfigManager.Config.StaticBaseUri, newsData.SmallImage), SmallImageTextureLoadad);
            }

            // Rooster
            roosterView.Init(roosterView.gameObject.name, null, $"news:{newsData.Id}");
        }

        private void SmallImageTextureLoadad(bool success, object data)
        {
            if (!success)
            {
                return;
            }

            // Texture2D.LoadImage replaces the 0x0 placeholder size with the decoded image's
            // dimensions.
            var texture = new Texture2D(0, 0);
            texture.LoadImage(data as byte[]);
            UIUtils.SetSpriteImage(image, texture);
            image.gameObject.SetActive(true);
        }

        #endregion

        #region BaseUIView

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);
            button.interactable = true;
            actionButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);
            button.interactable = false;
            actionButton.interactable = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Removing every subscriber means the destroyed item no longer holds references to the
            // panel's handler.
            if (Selected != null)
            {
                foreach (var d in Selected.GetInvocationList())
                {
                    Selected -= (SelectedEventHandler) d;
                }
            }
        }

        #endregion

        #region Event

        [UsedImplicitly]
        public void ButtonClick()
        {
            // Clicks are ignored while the view is not Active, as after Disable; with no Selected
            // subscribers nothing happens either.
            if (!Active)
            {
                return;
            }

            if (Selected == null)
            {
                return;
            }

            Selected(this);
        }

        [UsedImplicitly]
        public void ActionButtonClick()
        {
            if (!Active)
            {
                return;
            }

            NewsPanelView.RunAction(NewsData);
        }

        #endregion
    }
}
