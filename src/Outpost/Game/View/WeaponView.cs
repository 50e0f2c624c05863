/*
 * Entity view whose Show and Hide also switch its inner asset object on or off, after the base
 * view has run.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class WeaponView : EntityView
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
