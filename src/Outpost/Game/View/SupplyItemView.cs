using UnityEngine;
using Pellabex.Parzival.Pooling;
using Pellabex.Outpost.Graphics;

namespace Pellabex.Outpost.Game.View
{
    public class SupplyItemView : ItemView
    {
        [SerializeField] private GameObject shadow;
        [SerializeField] private Transform parachute;

        private bool dropped;

        public override void Show()
        {
            base.Show();
            dropped = false;
            parachute.gameObject.SetActive(true);
            shadow.SetActive(true);
        }

        public override void Hide()
        {
            base.Hide();
            parachute.gameObject.SetActive(false);
            shadow.SetActive(false);
        }

        protected override void Update()
        {
            base.Update();

            if (dropped)
                return;

            // The parachute is switched off once, when the item comes down to within 0.01 of
            // ground height. Show turns it back on and clears dropped.
            if (transform.position.y > 0.01f)
                return;

            dropped = true;
            parachute.gameObject.SetActive(false);
        }
    }
}
