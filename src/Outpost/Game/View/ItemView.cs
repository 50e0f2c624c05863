/*
 * Adds an inner asset object that is switched on and off along with the base Show and Hide.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class ItemView : EntityView
    {
        [SerializeField]
        private GameObject innerAssetGameObject;

        public override void Show()
        {
            base.Show();
            innerAssetGameObject.SetActive(true);
        }

        public override void Hide()
        {
            base.Hide();

            innerAssetGameObject.SetActive(false);
        }
    }
}
