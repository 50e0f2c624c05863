/*
 * Tracks whether this panel is the one the outpost view has snapped to, matched by its serialized
 * panelIndex, and enables or disables the panel to match. Panel 0 starts focused. A snap-start
 * event carrying the focused panel's index removes its focus, and a snap-end event carrying an
 * unfocused panel's index gives it focus.
 */
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI.View;

using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
    public class RootPanelView : BaseUIView
    {
        [SerializeField]
        private int panelIndex;

        public bool Focused { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            EventManager.On("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
            EventManager.On("OutpostView.PanelSnapEnd", OnOutpostViewPanelSnapEnd);
        }
        protected override void LateAwake()
        {
            base.LateAwake();

            if (panelIndex == 0)
            {
                Focused = true;
            }
        }

        private void OnOutpostViewPanelSnapStart(object source, object data0, object data1)
        {
            // data0 is cast to int, so both snap events must carry the panel index as a boxed int.
            var panelIndex = (int) data0;
            if (panelIndex != this.panelIndex)
            {
                return;
            }
            if (!Focused)
            {
                return;
            }

            Focused = false;
            OnFocusOut();
        }

        private void OnOutpostViewPanelSnapEnd(object source, object data0, object data1)
        {
            var panelIndex = (int) data0;
            if (panelIndex == this.panelIndex && !Focused)
            {
                Focused = true;
                OnFocusIn();
            }
        }

        /// <summary>
        /// Subclasses can override the focus hooks; an override that skips the base call also skips
        /// this Enable, or the Disable below.
        /// </summary>
        protected virtual void OnFocusIn()
        {
            Enable();
        }

        protected virtual void OnFocusOut()
        {
            Disable();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            EventManager.Unregister("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
            EventManager.Unregister("OutpostView.PanelSnapEnd", OnOutpostViewPanelSnapEnd);
        }
    }
}
