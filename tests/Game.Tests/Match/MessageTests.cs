/*
 * Feeds single server messages straight into the game's message processors through Battle.Feed and
 * checks the model, the views and the pools they touch. Each test first brings the battle to
 * Matched or Begun, so the game, the controller, the user's mercenary and the bot's exist before
 * any message arrives. The model keeps positions as the server sent them, while views sit
 * mirrored, so model checks use the fed numbers directly. Private view state is read and set
 * through the Field and SetField helpers, and pooled views are checked by looking into their
 * PoolManager lists.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.Message;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Senso.Math;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.Match.Battle;
using Object = UnityEngine.Object;

namespace Game.Tests.Match
{
    /// <summary>Each server message, fed to its processor in the layout of game.md §2.5 once the stand-in has
    /// matched the user (team 0, so the Supply view is mirrored: x becomes 23 - x) with a bot (team 1).</summary>
    public class MessageTests : EngineTest
    {
        /// <summary>
        /// Reads a view's private TMP_Text field by name and returns the text it shows.
        /// </summary>
        private static string Text(Component view, string field) => Field<TMP_Text>(view, field).text;

        /// <summary>
        /// Gathers the text of every EnergyUpdateView in the scene, so a damage number can be
        /// checked by its text, such as "-25".
        /// </summary>
        private static IEnumerable<string> EnergyNumbers() => Object.FindObjectsOfType<EnergyUpdateView>().Select(v => Text(v, "valueText"));

        [Fact]
        public void SupplyCountsGoLeftForTheUsersTeamAndRightForTheOther()
        {
            using var battle = new Battle().Matched();
            var score = battle.UI.SupplyScoreView;

            // Team index comes first; team 0 is the user's team, so its count of 3 shows on the
            // left and team 1's count of 5 on the right.
            battle.Feed(GameMessageProcessor.ProcessSupplyTeamItemCountMessage, (byte)0, (byte)3, (byte)8);
            battle.Feed(GameMessageProcessor.ProcessSupplyTeamItemCountMessage, (byte)1, (byte)5, (byte)8);
            // The victory timer starts and stops between the counts and the checks, and both
            // counts must be as they were.
            battle.Feed(GameMessageProcessor.ProcessSupplyVictoryTimerStartMessage, (byte)1, 10f);
            battle.Feed(GameMessageProcessor.ProcessSupplyVictoryTimerStopMessage);

            Assert.Equal("3", Text(score, "scoreLeftText"));
            Assert.Equal("5", Text(score, "scoreRightText"));
        }

        [Fact]
        public void TilesDestroyedInABatchAndRegrownChangeTheWorldAndTheMirroredSceneTile()
        {
            using var battle = new Battle().Begun();
            // With the mirroring, server x 10 becomes 23 - 10 = 13 on the scene side.
            var sceneTile = GameObject.Find("Wall_13");

            // Inside a batch, the scene tile keeps its state until EndBatch hands the batch to the
            // view.
            MapMessageProcessor.StartBatch();
            battle.Feed(MapMessageProcessor.ProcessTileDestroyedMessage, 10, 13);
            Assert.True(sceneTile.activeSelf);
            MapMessageProcessor.EndBatch(battle.View);

            Assert.True(battle.Game.World.GetMap().Tiles[10, 13].Walkable);
            Assert.False(sceneTile.activeSelf);

            // A regrown tile, outside any batch, blocks the tile again and shows its scene object
            // at once.
            battle.Feed(MapMessageProcessor.ProcessTileRegeneratedMessage, 10, 13);
            Assert.False(battle.Game.World.GetMap().Tiles[10, 13].Walkable);
            Assert.True(sceneTile.activeSelf);
        }

        [Fact]
        public void MercenaryUpdatesMoveTheMercenaryAndSetItsEnergyTeamAndItems()
        {
            using var battle = new Battle().Matched();
            var bot = battle.Mercenary(BotId);
            var user = battle.Controller.UserMercenary;

            // The update sets the bot's energy to 400 out of a maximum of 1000.
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryUpdateMessage, BotId, At(10, 11, 90), 400f, 1000f, 1f, 0f, 0f);
            battle.Feed(MercenaryMessageProcessor.ProcessMercenarySetTeamMessage, BotId, (byte)0);
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryItemCountUpdateMessage, UserId, (byte)ItemType.Supply, 2);
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryItemCountUpdateMessage, UserId, (byte)ItemType.Battery, 7);
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryFlareStatusChangeMessage, UserId, true);

            // The model keeps the server's coordinates, so X is 10 with no mirroring.
            Assert.Equal(10f, bot.Collider.Position.X);
            Assert.Equal(11f, bot.Collider.Position.Z);
            Assert.Equal(400f, bot.Energy);
            var botStatus = Field<MercenaryStatusView>(battle.View.GetMercenaryView(BotId), "mercenaryStatusView");
            var botHealthFill = Field<UnityEngine.UI.Image>(Field<GumSlider>(botStatus, "mercenaryHealthBarFillSlider"), "fillImage");
            // The bar animates, so the test waits for 400 / 1000 = 0.4 instead of reading it at
            // once.
            RunUntil(() => Mathf.Approximately(botHealthFill.fillAmount, 0.4f), "the bot's health bar did not fall to 400 of 1000", 3);
            Assert.Equal("400", Text(botStatus, "mercenaryHealthText"));
            // A heal that comes while the damage still animates is drawn once the animation ends.
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryUpdateMessage, BotId, At(10, 11, 90), 100f, 1000f, 1f, 0f, 0f);
            // A fall to 100 followed at once by a rise to 900 must end on the later value, 900 /
            // 1000 = 0.9.
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryUpdateMessage, BotId, At(10, 11, 90), 900f, 1000f, 1f, 0f, 0f);
            RunUntil(() => Mathf.Approximately(botHealthFill.fillAmount, 0.9f), "the bot's health bar did not rise to 900 after the damage animation", 3);
            Assert.Equal(0, bot.TeamIndex);
            Assert.Equal(2, user.Supplies);
            Assert.Equal(7, user.BatteryNumericalValue);
            Assert.True(user.HasFlare);
            // A flare puts the special weapon button into its Flare state and enables special
            // fire.
            Assert.Equal(SpecialWeaponButtonViewState.Flare, Field<SpecialWeaponButtonView>(battle.UI.ControlView, "specialWeaponButtonView").State);
            Assert.True(battle.Input.SpecialFireEnabled);
        }

        [Fact]
        public void DeathCountsTheKillerAndShowsTheRespawnCountdownThenRespawnRevives()
        {
            using var battle = new Battle().Begun();
            var user = battle.Controller.UserMercenary;
            var bot = battle.Mercenary(BotId);

            // The user dies with the bot as the killer.
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryDeadMessage, UserId, BotId, 3f);

            Assert.False(user.Alive);
            Assert.Equal(1, bot.Frags);
            Assert.NotNull(Object.FindObjectOfType<GameRespawnCountdownView>());
            // The one kill adds one entry to the frag feed.
            Assert.Single(Field<List<FragItemView>>(battle.UI.FragView, "fragItemViews"));

            // The respawn at (4, 4) with full energy brings the user back.
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryRespawnMessage, UserId, At(4, 4), 1000f, 1000f);

            Assert.True(user.Alive);
            Assert.Equal(1000f, user.Energy);

            // A killer that has already left takes no frag, but the death still counts.
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryDeadMessage, UserId, 99, 3f);

            Assert.False(user.Alive);
            Assert.Equal(1, bot.Frags);
            Assert.Single(Field<List<FragItemView>>(battle.UI.FragView, "fragItemViews"));
        }

        [Fact]
        public void AKillPastTheFeedsMaximumFadesTheOldestEntryWhichGoesBackToItsPoolOnce()
        {
            using var battle = new Battle().Begun();
            // The feed's maximum is lowered to 4 by reflection, so six kills push two entries past
            // it.
            SetField(battle.UI.FragView, "maxItemCount", 4u);

            for (int i = 0; i < 6; i++)
            {
                battle.Feed(MercenaryMessageProcessor.ProcessMercenaryDeadMessage, UserId, BotId, 3f);
                battle.Feed(MercenaryMessageProcessor.ProcessMercenaryRespawnMessage, UserId, At(4, 4), 1000f, 1000f);
            }
            // Runs the frame loop long enough for every entry, not only the two past the maximum,
            // to fade and leave the list.
            FrameLoop.Run(6);

            Assert.Empty(Field<List<FragItemView>>(battle.UI.FragView, "fragItemViews"));
            var pool = Field<Dictionary<System.Type, List<IPoolable>>>(OutpostGameObjectPoolManager.Instance, "itemMap")[typeof(FragItemView)];
            // A view returned to its pool twice would appear twice in the list, so the count of
            // distinct entries must match the count of all entries.
            Assert.Equal(pool.Count, pool.Distinct().Count());
            AssertNoException();
        }

        [Fact]
        public void EffectsReachTheMercenaryAndDamageNearTheCameraShowsItsNumber()
        {
            using var battle = new Battle().Begun();
            var user = battle.Controller.UserMercenary;
            var effects = new List<string>();
            // Records every effect name that the mercenary's EffectStateChanged reports.
            user.EffectStateChanged += (mercenary, effect, state) => effects.Add(effect);

            foreach (var effect in new[] { "stun", "confusion", "anchor", "invulnerability", "damage", "heal" })
            {
                battle.Feed(MercenaryMessageProcessor.ProcessMercenaryEffectTriggeredMessage, UserId, effect, 25);
            }

            // Damage and heal raise no state change; the damage shows instead as a number of -25.
            Assert.Equal(new[] { "stun", "confusion", "anchor", "invulnerability" }, effects);
            Assert.True(user.Confused());
            Assert.Contains("-25", EnergyNumbers());
        }

        [Fact]
        public void ProjectilesComeMoveAreGuidedTargetedAndGo()
        {
            using var battle = new Battle().Begun();
            var user = battle.Controller.UserMercenary;

            // Projectile 100 is fed as a grenade owned by the user, and it must take the user's
            // special weapon.
            battle.Feed(ProjectileMessageProcessor.ProcessProjectileInMessage, 100, UserId, "grenade", true, 1f, At(5, 5));
            var projectile = battle.Game.GetProjectile(100);
            Assert.Same(user.SpecialWeapon, projectile.Weapon);
            // Kept now because the game no longer knows the projectile once it goes out, and the
            // view is then checked back in its pool.
            var view = battle.View.GetEntityView<ProjectileView>(projectile);

            battle.Feed(ProjectileMessageProcessor.ProcessProjectileUpdateMessage, 100, At(6, 7));
            battle.Feed(ProjectileMessageProcessor.ProcessProjectileSetTargetMessage, 100, BotId);
            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryStartGuidingProjectileMessage, UserId, 100);
            // The impact on the bot is fed before the checks, and the projectile keeps the updated
            // position (6, 7).
            battle.Feed(ProjectileMessageProcessor.ProcessProjectileImpactMessage, 100, BotId, new Point(6, 1, 7), 30f);

            Assert.Equal(6f, projectile.Collider.Position.X);
            Assert.Same(battle.Mercenary(BotId), projectile.Target);
            Assert.Same(projectile, user.GuidedProjectile);

            battle.Feed(MercenaryMessageProcessor.ProcessMercenaryStopGuidingProjectileMessage, UserId);
            battle.Feed(ProjectileMessageProcessor.ProcessProjectileOutMessage, 100, 0L);
            // One tick after the out message lets the view be released.
            FrameLoop.Tick();

            Assert.Null(user.GuidedProjectile);
            Assert.Null(battle.Game.GetProjectile(100));
            AssertBackInPool(view);
        }

        /// <summary>
        /// Reads the view's PoolManager and waits, with a limit of 3, until the pool's items list
        /// holds the view again, then checks that no exception occurred.
        /// </summary>
        internal static void AssertBackInPool(Component view)
        {
            var pool = Field<PoolManager>(view, "poolManager");
            RunUntil(() => Field<List<IPoolable>>(pool, "items").Contains((IPoolable)view), $"{view.name} did not go back to its pool", 3);
            AssertNoException();
        }

        [Fact]
        public void ItemsOfEachTypeComeWithTheirViewsAndGo()
        {
            using var battle = new Battle().Begun();

            // Supply and flare items are fed with an empty string, while the battery names its
            // kind.
            battle.Feed(ItemMessageProcessor.ProcessItemInMessage, 200, (byte)ItemType.Supply, "", At(12, 12));
            battle.Feed(ItemMessageProcessor.ProcessItemInMessage, 201, (byte)ItemType.Battery, "battery_small", At(12, 13));
            battle.Feed(ItemMessageProcessor.ProcessItemInMessage, 202, (byte)ItemType.Flare, "", At(12, 14));
            battle.Feed(ItemMessageProcessor.ProcessItemUpdateMessage, 200, At(13, 12));

            var supply = battle.Game.GetItem(200);
            Assert.Equal(13f, supply.Collider.Position.X);
            Assert.NotNull(battle.View.GetEntityView<BatteryItemView>(battle.Game.GetItem(201)));
            Assert.IsType<Flare>(battle.Game.GetItem(202));
            var supplyView = battle.View.GetEntityView<SupplyItemView>(supply);
            // A supply item that has just arrived is shown, not hidden.
            Assert.False(supplyView.Hidden);
            Assert.NotNull(battle.View.GetEntityView<FlareItemView>(battle.Game.GetItem(202)));

            // The out message removes both the model item and its view.
            battle.Feed(ItemMessageProcessor.ProcessItemOutMessage, 200, new Point(13, 0, 12));

            Assert.Null(battle.Game.GetItem(200));
            Assert.Null(battle.View.GetEntityView<SupplyItemView>(supply));

            // Clearing the views of a type hands each back to its pool once.
            var flareView = battle.View.GetEntityView<FlareItemView>(battle.Game.GetItem(202));
            battle.View.ClearEntityViews<FlareItemView>();
            var pool = Field<Dictionary<System.Type, List<IPoolable>>>(OutpostGameObjectPoolManager.Instance, "itemMap")[typeof(FlareItemView)];
            // Single with a filter fails if the flare view sits in the pool twice.
            Assert.Single(pool, item => item == (IPoolable)flareView);
        }

        [Fact]
        public void WeaponsDeployFireAimAndGo()
        {
            using var battle = new Battle().Begun();
            var bot = battle.Mercenary(BotId);

            // Turret 300 is placed for the bot; the update that follows sets the value read back
            // as its health, 60.
            battle.Feed(WeaponMessageProcessor.ProcessWeaponInMessage, 300, "turret_gun", BotId, 1u, 80f, At(18, 18));
            battle.Feed(WeaponMessageProcessor.ProcessWeaponUpdateMessage, 300, 60f, At(18, 18, 45));
            battle.Feed(WeaponMessageProcessor.ProcessWeaponSetTargetMessage, 300, UserId);
            // Start and stop firing are addressed by the bot's own weapon id, not by the turret's.
            battle.Feed(WeaponMessageProcessor.ProcessWeaponStartFiringMessage, bot.Weapon.Id);
            battle.Feed(WeaponMessageProcessor.ProcessWeaponStopFiringMessage, bot.Weapon.Id);
            battle.Feed(WeaponMessageProcessor.ProcessWeaponFireMessage, BotId, false, 135f, true);

            var turret = battle.Game.GetWeapon(300);
            Assert.Same(bot, turret.Mercenary);
            Assert.Equal(60f, turret.Health);
            Assert.Same(battle.Controller.UserMercenary, turret.Target);
            // Turned to the fire angle as the view turns an entity: -135, mirrored to 45.
            Assert.Equal(45f, battle.View.GetMercenaryView(BotId).transform.eulerAngles.y, 3);

            // The out message removes the turret from the game.
            battle.Feed(WeaponMessageProcessor.ProcessWeaponOutMessage, 300, new Point(18, 0, 18));
            Assert.Null(battle.Game.GetWeapon(300));
        }

        [Fact]
        public void AnExplosionNearTheCameraShakesItAndItsImpactShowsTheDamage()
        {
            using var battle = new Battle().Begun();
            var shake = GameCamera.Instance.GetComponent<ShakeModifier>();
            var amplitude = shake.Amplitude;
            var user = battle.Controller.UserMercenary;
            // Where the camera looks, in the server's (unmirrored) coordinates.
            var near = battle.Controller.ProcessMirrorCoordinates(GameCamera.Instance.TargetPosition);

            // Centred on the camera's target, the explosion is close enough to shake the camera.
            battle.Feed(EntityMessageProcessor.ProcessExplosionInMessage, near.x, 0f, near.z, 2f, 10, "grenade_explosion");
            // The impact on the user, at the user's own position, shows -40.
            battle.Feed(EntityMessageProcessor.ProcessExplosionImpactMessage, 400, UserId, user.Collider.Position, 40f);

            Assert.True(shake.Amplitude > amplitude);
            Assert.Contains("-40", EnergyNumbers());
            // The explosion view must go back to its pool once it is done.
            AssertBackInPool(Object.FindObjectOfType<ExplosionView>());
        }

        [Fact]
        public void EntityVisibilityShowsAndHidesTheView()
        {
            using var battle = new Battle().Begun();
            var botView = battle.View.GetMercenaryView(BotId);

            // A hidden bot still takes the energy fed with the message.
            battle.Feed(EntityMessageProcessor.ProcessEntityVisibilityMessage, BotId, false, At(19, 19), 900f, 1000f);
            Assert.True(botView.Hidden);
            Assert.Equal(900f, battle.Mercenary(BotId).Energy);

            battle.Feed(EntityMessageProcessor.ProcessEntityVisibilityMessage, BotId, true, At(19, 19), 900f, 1000f);
            Assert.False(botView.Hidden);
        }

        [Fact]
        public void ShrinkWarningStartsTheCountdownAndTheAreasThenShrinkSetsTheArea()
        {
            using var battle = new Battle(GameMode.Survival).Matched();
            var survival = battle.UI.SurvivalScoreView;
            var area = Field<ShrinkAreaView>(battle.View, "shrinkAreaView");

            // The warning gives the current centre (12, 12) and the next target (10, 14).
            battle.Feed(ShrinkMessageProcessor.ProcessShrinkWarningMessage, 9.5f, new Point(12, 0, 12), new Point(10, 0, 14), 17f, 8f, 10f);

            Assert.True(Field<GameObject>(survival, "shrinkCountdownGameObject").activeSelf);
            Assert.Contains("10", Text(survival, "shrinkCountdownTimeText"));
            // The target area view is placed at the fed point's coordinates exactly as given.
            Assert.Equal(new Vector3(10, 0, 14), Field<ShrinkTargetAreaView>(battle.View, "shrinkTargetAreaView").transform.position);

            // The shrink moves the current area to (11, 13) and activates it; an impact on the
            // user is fed as well.
            battle.Feed(ShrinkMessageProcessor.ProcessShrinkMessage, new Point(11, 0, 13), 12f);
            battle.Feed(ShrinkMessageProcessor.ProcessShrinkImpactMessage, UserId, 5f);

            Assert.True(area.gameObject.activeSelf);
            Assert.Equal(new Vector3(11, 0, 13), area.transform.position);
        }

        [Fact]
        public void CratesComeTakeDamageAndGoAndTheNearestDropAlertShowsOnTheCompass()
        {
            using var battle = new Battle().Begun();

            battle.Feed(CrateMessageProcessor.ProcessCrateInMessage, 500, At(12, 12));
            var crate = battle.Game.GetCrate(500);
            var crateView = battle.View.GetEntityView<CrateView>(crate);
            battle.Feed(CrateMessageProcessor.ProcessCrateUpdateMessage, 500, At(12, 11));
            battle.Feed(CrateMessageProcessor.ProcessCrateEnergyUpdateMessage, 500, 250f);
            // Projectile impacts reach crates by entity id too, so crate 500 shows -20.
            battle.Feed(ProjectileMessageProcessor.ProcessProjectileImpactMessage, 101, 500, new Point(12, 0, 11), 20f);

            Assert.Equal(11f, crate.Collider.Position.Z);
            Assert.Equal(250f, crate.Energy);
            Assert.False(crateView.Hidden);
            Assert.Contains("-20", EnergyNumbers());

            battle.Feed(CrateMessageProcessor.ProcessCrateOutMessage, 500);
            Assert.Null(battle.Game.GetCrate(500));

            // Of the two alerts, the one at (12, 12) is the nearer and becomes the one the
            // controller tracks; the other is far off at (200, 200).
            battle.Feed(CrateMessageProcessor.ProcessDropAlertInMessage, 600, new Point(12, 0, 12), 5f);
            battle.Feed(CrateMessageProcessor.ProcessDropAlertInMessage, 601, new Point(200, 0, 200), 5f);
            Assert.Equal(600, battle.Controller.DropAlertEntityId);
            Assert.Equal(new Vector2(12, 12), battle.Controller.DropAlertPosition);

            // Removing the tracked alert leaves the controller with no alert.
            battle.Feed(CrateMessageProcessor.ProcessDropAlertOutMessage, 600);
            Assert.False(battle.Controller.HasDropAlert);
        }

        [Fact]
        public void ObserversSeeChatTeamBetsAndDeathBets()
        {
            using var battle = new Battle(GameMode.Survival, GameUserMode.Observer).Matched();
            var observer = battle.UI.ObserverView;

            battle.Feed(ObserverMessageProcessor.ProcessChatMessage, "Ann", "go blue");
            // Two team bets from different users, both on team 1, so the bet panel counts 2 for
            // that team.
            battle.Feed(ObserverMessageProcessor.ProcessTeamBetMessage, 7u, "Ann", (byte)255, (byte)1);
            battle.Feed(ObserverMessageProcessor.ProcessTeamBetMessage, 8u, "Bob", (byte)255, (byte)1);
            // Activating death bets shows the death bet button.
            battle.Feed(ObserverMessageProcessor.ProcessActivateDeathBetMessge);
            // A death bet on the bot marks its status view with the bettor's name.
            battle.Feed(ObserverMessageProcessor.ProcessDeathBetMessage, "Ann", BotId, (byte)1);

            Assert.Contains("go blue", Text(observer.ChatView, "messagesText"));
            Assert.Equal(2, observer.BetPanelView.GetBetCount(1));
            Assert.True(Field<UnityEngine.UI.Button>(observer, "deathBetButton").gameObject.activeSelf);
            var botView = battle.View.GetMercenaryView(BotId);
            var marker = Field<DeathBetMarkerView>(Field<MercenaryStatusView>(botView, "mercenaryStatusView"), "deathBetMarkerView");
            Assert.True(botView.HasDeathBet);
            Assert.True(marker.gameObject.activeInHierarchy);
            Assert.Equal("Ann", Text(marker, "userNameText"));

            // The result clears the bot's death bet and hides its marker.
            battle.Feed(ObserverMessageProcessor.ProcessDeathBetResultMessage, "Ann", BotId, true);

            Assert.False(botView.HasDeathBet);
            Assert.False(marker.gameObject.activeSelf);
            Assert.Equal(2, Text(observer.ChatView, "messagesText").Split('\n').Length);
        }
    
        [Fact]
        public void ASurvivalResultUpdatesTheUserAndLeavesThemWatchingAsAGhost()
        {
            using var battle = new Battle(GameMode.Survival).Begun();
            var user = AppUser.Instance;
            var rewards = user.RewardMap.Count;
            var result = new GameResultResponse
            {
                Results = new[]
                {
                    new UserGameResultResponseData
                    {
                        // The user loses, gains 3 medals and receives a new default reward.
                        UserId = user.Id, ClassId = user.SelectedMercenary.ClassId, UserName = user.Name, GameResult = (int)GameResult.Lose, TeamIndex = 0,
                        MedalIncrement = 3, SoftCurrencyIncrement = 10,
                        Mercenaries = new[] { new MercenaryMedalData { ClassId = user.SelectedMercenary.ClassId, Medals = 3, MedalChange = 3 } },
                        Rewards = new[] { new RewardData { Id = 77, RewardId = "reward_default", Type = "default", UnlockEndDate = "", UserLevel = 1 } },
                        UserUpdateData = new UserUpdateData { UpdateSoftCurrency = true, SoftCurrency = 510, VictoryRewardDate = "" },
                    },
                },
            };

            // The result is passed as JSON, as the server sends it.
            battle.Feed(GameMessageProcessor.ProcessGameResultMessage, true, JsonUtility.ToJson(result), true, 61.5f);
            FrameLoop.Tick();

            // Soft currency is set from UserUpdateData to 510, not raised by the increment of 10.
            Assert.Equal(510u, user.SoftCurrency);
            Assert.Equal(3u, user.SelectedMercenary.Medals);
            Assert.Equal(rewards + 1, user.RewardMap.Count);
            // After this loss the user stays in the match as a ghost with input off, and the
            // result panel opens.
            Assert.Equal(GameUserMode.Ghost, battle.Controller.GameUserMode);
            Assert.False(battle.Input.InputEnabled);
            Assert.NotNull(GameResultPanelView.Instance);
        }

        [Fact]
        public void ABetResultOpensItsPopup()
        {
            using var battle = new Battle(GameMode.Survival, GameUserMode.Observer).Matched();

            // An observer's bet result, also passed as JSON, opens a popup.
            battle.Feed(GameMessageProcessor.ProcessBetResultMessage, true, JsonUtility.ToJson(new UserBetResultResponseData { TeamBet = true, UserUpdateData = new UserUpdateData() }));

            Assert.NotNull(Object.FindObjectOfType<Pellabex.Parzival.UI.Components.PopupView>());
        }
    }
}
