/*
 * Gives a laser trail one of two colour lookup textures based on the projectile's team. Survival
 * mode and Supply players and ghosts compare the team with the user's team. Supply observers, who
 * have no team of their own, map team index 0 to the first texture.
 */
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class LaserProjectileView : ProjectileView
    {
        [SerializeField]
        private global::UnityEngine.Texture team0LutTexture;

        [SerializeField]
        private global::UnityEngine.Texture team1LutTexture;

        [SerializeField]
        private VfxLaserTrail trail;

        protected override void SetUpForSurvivalMode(int teamIndex)
        {
            trail.SetLut(GameController.Instance.IsUserMercenaryTeam(teamIndex) ? team0LutTexture : team1LutTexture);
        }

        protected override void SetUpForSupplyMode(int teamIndex)
        {
            switch (GameController.Instance.GameUserMode)
            {
                case GameUserMode.Player:
                case GameUserMode.Ghost:
                    trail.SetLut(GameController.Instance.IsUserMercenaryTeam(teamIndex) ? team0LutTexture : team1LutTexture);
                    break;
                case GameUserMode.Observer:
                    trail.SetLut(teamIndex == 0 ? team0LutTexture : team1LutTexture);
                    break;
            }
        }
    }
}
