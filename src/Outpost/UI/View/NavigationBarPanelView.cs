/*
 * Drives the bottom navigation bar: three buttons and a marker that slides under the active
 * button. Awake caches each button's RectTransform. Init labels the buttons, marks the Battle
 * panel active and listens for the outpost view's panel snap events. A snap start updates the
 * active button and animates the marker, and button clicks are ignored until the snap ends.
 * OnDestroy unregisters both events and stops the marker's tweens.
 */
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class NavigationBarPanelView : BaseUIView
	{
		#region Constants

        /// <summary>
        /// Matched to buttons by array order. The serialized buttons array must not be longer than
        /// this array.
        /// </summary>
        private static readonly string[]    buttonLocales = new[] { "squad", "battle", "news" };
        private const           float       switchAnimationDuration = 0.5f;
		
		#endregion

		#region Serialised Fields

		[SerializeField] private NavigationButtonView[] buttons;
		[SerializeField] private RectTransform          currentPanelMarkeRectTransform;
		[SerializeField] private Image					arrowL;
		[SerializeField] private Image					arrowR;

		#endregion

		#region Private Properties

        /// <summary>
        /// True between the PanelSnapStart and PanelSnapEnd events, and it blocks ButtonClick
        /// during that time.
        /// </summary>
        private bool                     snapping;
        /// <summary>
        /// Filled in Awake in the same order as buttons, so one index selects both a button and its
        /// rect.
        /// </summary>
        private RectTransform[]          buttonRectTransforms;
		

		#endregion

		#region MonoBehaviour Functions

		protected override void Awake()
		{
			base.Awake();

			buttonRectTransforms = new RectTransform[buttons.Length];
			for (int i = 0; i < buttons.Length; ++i)
			{
				buttonRectTransforms[i] = buttons[i].GetComponent<RectTransform>();
			}
		}

		#endregion

		#region Initialisation Functions

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            EventManager.On("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
            EventManager.On("OutpostView.PanelSnapEnd", OnOutpostViewPanelSnapEnd);

            int count = 0;

			foreach (var button in buttons)
			{
				button.Init(button.gameObject.name, this, buttonLocales[count]);
				AddChildrenUIView(button);
				count++;
			}

			// Battle panel selected at the start
			int selectedIndex = (int) RootPanel.Battle;
			buttons[selectedIndex].ShowActive(false);
			// The marker moves without animation, so it starts already under the Battle button.
			UpdateCurrentPanelMarkeRectTransform(selectedIndex, false);
        }
        
        private void OnOutpostViewPanelSnapStart(object source, object data0, object data1)
        {
            snapping = true;

            // The event data are the old panel index (data0) and the new one (data1), both boxed
            // ints.
            int oldIndex = (int)data0;
            int newIndex = (int)data1;
            buttons[oldIndex].ShowInactive();
            buttons[newIndex].ShowActive();

            // update current panel mark
            UpdateCurrentPanelMarkeRectTransform(newIndex);
        }

        private void OnOutpostViewPanelSnapEnd(object source, object data0, object data1)
        {
        	snapping = false;
        }

        #endregion

        #region Update view functions

		/// <summary>
		/// Updates the current panel marker.
		/// </summary>
		/// <param name="index">The panel index.</param>
		/// <param name="animated">if set to <c>true</c> [animated].</param>
		private void UpdateCurrentPanelMarkeRectTransform(int index, bool animated = true)
		{
			// The layout is rebuilt first, so the button sizes and positions read below are
			// current, which matters most on the first call from Init.
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);

            var buttonRectTransform = buttonRectTransforms[index];
            // The arrows hide at the ends. With three buttons, index 0 hides the left arrow and
            // index 2 hides the right one.
            arrowL.enabled = (index != 0);
            arrowR.enabled = (index != buttonRectTransforms.Length-1);

            // resize
            currentPanelMarkeRectTransform.sizeDelta = new Vector2(buttonRectTransform.sizeDelta.x, currentPanelMarkeRectTransform.sizeDelta.y);

            // calculate position
            Vector3 endPosition = currentPanelMarkeRectTransform.position;
            // Only x follows the button. The marker's y and z stay where they are.
            endPosition.x = buttonRectTransform.position.x;
    
        	// set position
			if (animated)
			{
				GoTweenConfig tween = new GoTweenConfig();
                tween.easeType = GoEaseType.CircOut;
				tween.position(endPosition);
				// Any tween still running is stopped first, so a quick second snap does not fight
				// the one before it.
				Go.killAllTweensWithTarget(currentPanelMarkeRectTransform);
                // The marker moves over 0.5 seconds with a CircOut ease.
                Go.to(currentPanelMarkeRectTransform, switchAnimationDuration, tween);
			}
			else
			{
				currentPanelMarkeRectTransform.position = endPosition;
			}
		}

		#endregion

		#region Button Click Functions

		[UsedImplicitly]
		public void ButtonClick(int index)
		{
            if (!Active || snapping)
            {
                return;
            }

			// The index goes straight to the outpost view, which is then expected to raise the
			// snap events that update this bar.
			OutpostView.Instance.GoToRootPanel(index);
		}

		#endregion

        #region MonoBehaviour

        protected override void OnDestroy()
        {
            base.OnDestroy();

            EventManager.Unregister("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
            EventManager.Unregister("OutpostView.PanelSnapEnd", OnOutpostViewPanelSnapEnd);
            // Stops any running marker tween so that it does not keep animating a destroyed
            // transform.
            Go.killAllTweensWithTarget(currentPanelMarkeRectTransform);
        }

        #endregion
	}
}
