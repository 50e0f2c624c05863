/*
 * Checks the ConfigModel that SensoTest reads from model.json and post-processes. The first test
 * follows links from one entry to another and checks the values found at the end of each link. The
 * second test checks that each lookup finds its entry, and that unknown ids and indices give null.
 */
using Xunit;

namespace Game.Tests.Senso
{
    public class ModelDataTests : SensoTest
    {
        [Fact]
        public void TheModelFromJsonLinksWhatItsIdsName()
        {
            var soldier = Model.GetClassById("soldier", 3);
            // The turret is reached through four links: the launcher's projectile, that
            // projectile's expiry effect, and the weapon the effect deploys.
            var turret = Model.GetWeaponById("turret_launcher").Projectile.ExpireEffect.DeployWeapon;
            var grenade = Model.GetProjectileById("grenade");

            Assert.Equal(("rifle", "grenade_launcher", "class_rarity_0"), (soldier.Weapon.Id, soldier.SpecialWeapon.Id, soldier.ClassRarity.Id));
            Assert.Equal(60f, soldier.Weapon.Projectile.EnemyEffect.Damage);
            Assert.Equal(("turret_gun", "turret_bullet"), (turret.Id, turret.Projectile.Id));
            // Assert.Same is used rather than Assert.Equal. The grenade's explosion must be the
            // very object that the explosion lookup returns.
            Assert.Same(Model.GetExplosionById("grenade_explosion"), grenade.ExpireEffect.Explosion);
            Assert.Equal(150f, grenade.ExpireEffect.Explosion.EnemyEffect.Damage);
            // FireDelay and ProjectileOffset are arrays, and xUnit compares them element by
            // element.
            Assert.Equal(new[] { 0.1f }, Model.GetWeaponById("rifle", 5).FireDelay);
            Assert.Equal(new[] { 0.5f, 0.5f, 0f }, soldier.Weapon.ProjectileOffset);
            Assert.Equal("trigger_drop_alarm", Model.GetWeaponById("flare_launcher").Projectile.ExpireEffect.SpecialAction);
        }

        [Fact]
        public void LookUpsFindArenasBatteriesRewardsAndLevelsAndNothingForUnknownIds()
        {
            var arena = Model.GetArenaByIndex(0);

            Assert.Same(arena, Model.GetArenaById("arena_0"));
            Assert.Equal((4, 3, 60f), (arena.SurvivalCrateCount, arena.SurvivalShrinks.Length, arena.SurvivalShrinks[0].Size));
            Assert.Equal((2, 0.4f), (Model.GetBatteryById("battery_large").Value, Model.GetBatteryById("battery_large").Radius));
            // MinSoftCurrency is applied to an argument. With 2, the free reward gives 40.
            Assert.Equal(40f, Model.GetRewardById("reward_free").MinSoftCurrency.Apply(2));
            Assert.Equal(100, Model.GetUserLevelByLevel(2).LevelXp);
            // A missing index, an unknown id, an empty id and a null id each give null rather than
            // an exception.
            Assert.Null(Model.GetArenaByIndex(7));
            Assert.Null(Model.GetWeaponById("nothing"));
            Assert.Null(Model.GetClassById("", 1));
            Assert.Null(Model.GetBatteryById(null));
        }
    }
}
