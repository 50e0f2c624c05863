/*
 * Shows the pre-game countdown. Init displays the starting count and registers a 1-second timer
 * whose id comes from this object's hash code. Each tick decrements the count and refreshes the
 * text. When the count reaches zero, the view dispatches EventComplete and destroys itself.
 * OnDestroy unregisters and stops the timer by rebuilding the same id.
 */
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
    public class GameStartCountdownView : BaseUIView
    {
        #region Events

        /// <summary>
        /// This event is dispatched through EventManager when the countdown reaches zero, just
        /// before the view is destroyed.
        /// </summary>
        public const string EventComplete = "GameStartCountdownView.Complete";

        #endregion

        #region Locales

        private const string LocaleId = "game_start_countdown";
        private const string ObservedLocaleId = "observed_game_start_countdown";

        #endregion

        [SerializeField] private TMP_Text text;
        [SerializeField] private TMP_Text durationText;

        private string timerId;
        private uint duration;
        /// <summary>
        /// When true, the observed-countdown label is used instead of the normal one.
        /// </summary>
        private bool observed;

        public void Init(string id, BaseUIView parent, uint duration, bool observed)
        {
            base.Init(id, parent);

            this.duration = duration;
            this.observed = observed;

            UpdateText();

            // The timer id is built from this object's hash code. OnDestroy rebuilds the same
            // string to release the timer.
            timerId = string.Format("timer:{0}", GetHashCode());
            TimeManager.StartTimer(timerId, 1.0f);
            TimeManager.RegisterTimerCallback(timerId, TimeManagerOnTimer);
        }

        private void TimeManagerOnTimer(string timerId, float intervalSeconds)
        {
            // For example, with a duration of 3 the ticks show 2 and then 1, and the third tick
            // dispatches and destroys.
            duration--;

            if (duration == 0)
            {
                EventManager.Dispatch(this, GameStartCountdownView.EventComplete, null, null);
                Destroy(gameObject);
            }
            else
            {
                UpdateText();
            }
        }

        private void UpdateText()
        {
            // The label and the count are both reapplied on every update.
            LocalisationManager.ApplyLocaleId(text, observed ? ObservedLocaleId : LocaleId);
            LocalisationManager.ApplyLiteral(durationText, duration.ToString());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The id is rebuilt rather than read from timerId; both give the same string for the
            // same object.
            TimeManager.UnregisterTimerCallback(string.Format("timer:{0}", GetHashCode()), TimeManagerOnTimer);
            TimeManager.StopTimer(string.Format("timer:{0}", GetHashCode()));
        }
    }
}
