/*
 * Item view that switches its shadow GameObject on and off together with the base item view's own
 * show and hide.
 */
namespace Pellabex.Outpost.Game.View {
	using UnityEngine;
    using Pellabex.Parzival.Pooling;
	
	public class FlareItemView : ItemView {
        [SerializeField]
        private GameObject shadow;

        public override void Show() {
            base.Show();
            shadow.SetActive(true);
        }

        public override void Hide() {
            base.Hide();
            shadow.SetActive(false);
        }
    }
}
