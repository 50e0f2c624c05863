/*
 * Displays a number badge for one rooster id. It hides itself when the count is zero or less and
 * shows three dots above 9. A managed view listens on an event named by RoosterManager's
 * player-pref key for that id and re-reads the count from RoosterManager on each event. An
 * unmanaged view starts hidden at zero and changes only when a caller invokes UpdateRoosterCount.
 */
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;

using Pellabex.Parzival.Rooster;
using TMPro;
using UnityEngine;
using Image = UnityEngine.UI.Image;

namespace Pellabex.Outpost.UI.View {
    public class RoosterView : BaseUIView
    {
        public string RoosterId { get; private set; }
        public bool Managed { get; private set; }

        [SerializeField]
        private string roosterId;

        [SerializeField]
        private Image image;

        [SerializeField]
        private TMP_Text valueText;

        private const int MaxAlert = 9;
        private const string MaxReachedString = "···";

        /// <summary>
        /// A roosterId set in the inspector makes the view set itself up as managed, using the
        /// object's name as its id and no parent.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            if (!string.IsNullOrEmpty(roosterId)) {
                Init(gameObject.name, null, roosterId);
            }
        }

        public void Init(string id, BaseUIView parent, string roosterId, bool managed = true) {
            base.Init(id, parent);

            RoosterId = roosterId;
            Managed = managed;

            if (Managed) {
                EventManager.On(RoosterManager.GetRoosterPlayerPrefKey(RoosterId), RoosterManagerOnRoosterUpdated);

                Refresh();
            } else {
                UpdateRoosterCount(0);
            }
        }

        private void RoosterManagerOnRoosterUpdated(object source, object data0, object data1) {
            Refresh();
        }

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);

            image.enabled = true;
            valueText.enabled = true;
        }

        /// <summary>
        /// Besides the base behaviour, the image and text components are switched off so the badge
        /// disappears visually.
        /// </summary>
        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);

            image.enabled = false;
            valueText.enabled = false;
        }

        /// <summary>
        /// Does nothing for an unmanaged view; such a view only changes through UpdateRoosterCount.
        /// </summary>
        public void Refresh() {
            if (Managed) {
                int roosterCount = RoosterManager.GetRoosterCount(RoosterId);
                UpdateRoosterCount(roosterCount);
            }
        }

        /// <summary>
        /// Example: 3 shows 3, 12 shows the three dots, and 0 or a negative number clears the text
        /// and hides the badge.
        /// </summary>
        public void UpdateRoosterCount(int roosterCount) {
            if (roosterCount <= 0) {
                LocalisationManager.ApplyLiteral(valueText, string.Empty);
                Hide();
            } else {
                LocalisationManager.ApplyLiteral(valueText, roosterCount > MaxAlert ? MaxReachedString : roosterCount.ToString());
                Show();
            }
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            EventManager.Unregister(RoosterManager.GetRoosterPlayerPrefKey(RoosterId), RoosterManagerOnRoosterUpdated);
        }
    }
}
