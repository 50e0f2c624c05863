/*
 * Drives Parzival services through their static or singleton entry points and checks what can be
 * observed afterwards: the one-second timer, object pools, audio playback, localisation, prefab
 * and asset caching, bundle downloads, analytics, screen-to-ground picking and local
 * notifications. Tests that depend on time advance frames with FrameLoop.Tick or wait with
 * RunUntil. Tests that change global state, such as a named pool or the Analytics switch, restore
 * it in finally blocks. A counting poolable and its factory let the pool test see every creation,
 * reset and disposal.
 */
using System;
using System.Collections.Generic;
using Pellabex.Parzival.Analytics;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Input;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Platform;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UnityObject;
using Prime31;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Parzival
{
    public class ServiceTests : EngineTest
    {
        [Fact]
        public void OneSecondTimerCallsItsCallbacksEverySecondUntilUnregistered()
        {
            var ticks = new List<float>();
            Action<string, float> callback = (id, interval) => ticks.Add(interval);
            // The callback is expected to receive the one-second interval on each tick: no tick in
            // the first nine frames, and exactly two after twenty-five.
            TimeManager.StartTimer(TimeManager.OneSecondTimer, 1);
            TimeManager.RegisterTimerCallback(TimeManager.OneSecondTimer, callback);

            FrameLoop.Tick(9);
            Assert.Empty(ticks);
            FrameLoop.Tick(16);
            Assert.Equal(new[] { 1f, 1f }, ticks);

            // After unregistering, twenty more frames must add nothing.
            TimeManager.UnregisterTimerCallback(TimeManager.OneSecondTimer, callback);
            FrameLoop.Tick(20);
            Assert.Equal(2, ticks.Count);
        }

        /// <summary>
        /// Counts its resets and records disposal, so the pool test can tell what the pool did to
        /// each item.
        /// </summary>
        private sealed class Probe : IPoolable
        {
            public int Resets;
            public bool Disposed;

            public void Reset() => Resets++;

            public void Dispose() => Disposed = true;
        }

        private sealed class ProbeFactory : IPoolableFactory
        {
            /// <summary>
            /// Keeps every probe in creation order, so the test can reach the item the pool made
            /// when it was filled.
            /// </summary>
            public readonly List<Probe> Made = new List<Probe>();

            public IPoolable Create()
            {
                var probe = new Probe();
                Made.Add(probe);
                return probe;
            }
        }

        /// <summary>
        /// Each row gives the reset count expected after filling, after the first Get and after
        /// that item is returned. ResetOnPool resets once at fill time, ResetOnGet on the Get, and
        /// ResetOnReturn only when the item comes back.
        /// </summary>
        [Theory]
        [InlineData(PoolableResetType.ResetOnPool, 1, 1, 1)]
        [InlineData(PoolableResetType.ResetOnGet, 0, 1, 1)]
        [InlineData(PoolableResetType.ResetOnReturn, 0, 0, 1)]
        public void PoolHandsOutItsItemsAndResetsThemAsItsResetTypeSays(PoolableResetType resetType, int afterFill,
            int afterGet, int afterReturn)
        {
            var poolId = "test:" + resetType;
            var factory = new ProbeFactory();
            PoolingManager.CreatePoolManager(poolId, factory, resetType, 1, 1);
            try
            {
                // The pool is expected to have called the factory once at creation, so the first
                // probe made is the pooled one.
                var pooled = factory.Made[0];
                Assert.Equal(afterFill, pooled.Resets);

                Assert.Same(pooled, PoolingManager.Get(poolId));
                Assert.Equal(afterGet, pooled.Resets);
                // A second Get on the emptied pool makes a new probe through the factory.
                var extra = (Probe)PoolingManager.Get(poolId);
                Assert.Equal(2, factory.Made.Count);

                PoolingManager.Return(poolId, pooled);
                Assert.Equal(afterReturn, pooled.Resets);
                // With the first probe already back, returning the extra one is expected to
                // dispose it.
                PoolingManager.Return(poolId, extra);
                Assert.True(extra.Disposed);
                Assert.False(pooled.Disposed);
            }
            finally
            {
                // Disposing in finally keeps the pool from outliving a failed assertion.
                // Afterwards its kept item is disposed and Get on the removed id returns null.
                PoolingManager.DisposePool(poolId);
            }
            Assert.True(factory.Made[0].Disposed);
            Assert.Null(PoolingManager.Get(poolId));
        }

        [Fact]
        public void AudioManagerPlaysOnPooledCopiesOfItsReferenceSource()
        {
            // The Main scene's objects, without the app: its bootstrap is not part of this job.
            UnityEngine.Object.DestroyImmediate(Player.Program.BuildMainScene().gameObject);
            var manager = AudioManager.Instance;
            // Each of the three plays is expected to get a distinct source, named after the clip
            // and parented under the manager.
            manager.Init(1, 2);
            var clip = new AudioClip { name = "click" };

            var first = manager.Play(clip);
            var second = manager.Play(clip, true);
            var third = manager.Play(clip);

            Assert.True(first.Source.isPlaying);
            Assert.Same(clip, first.Source.clip);
            Assert.True(second.Source.loop);
            Assert.Equal("click", first.Source.gameObject.name);
            Assert.Same(manager.transform, first.Source.transform.parent);
            Assert.Equal(3, new HashSet<AudioSource> { first.Source, second.Source, third.Source }.Count);

            // After the returns, the first two sources should be stopped, cleared, unlooped and
            // renamed, and the third destroyed. Unity's == null is true for a destroyed object.
            // Later plays reuse the kept sources in return order.
            manager.AudioSourcePoolManager.Return(first);
            manager.AudioSourcePoolManager.Return(second);
            manager.AudioSourcePoolManager.Return(third);
            FrameLoop.Tick();

            Assert.False(first.Source.isPlaying);
            Assert.Null(first.Source.clip);
            Assert.False(second.Source.loop);
            Assert.StartsWith("PoolableAudioSource:", first.Source.gameObject.name);
            Assert.True(third.Source == null);
            Assert.Same(first, manager.Play(clip));
            Assert.Same(second, manager.Play(clip));
        }

        [Fact]
        public void LanguageSelectsItsLocalesAndMissingTextsFallBack()
        {
            var announced = new List<object>();
            // Only the two successful SetLanguage calls should announce their id.
            EventManager.On(LocalisationManager.EventSetLanguage, (source, languageId, unused) => announced.Add(languageId));
            foreach (var languageId in new[] { "En", "Es", "Ja" })
            {
                LocalisationManager.AddLanguage(languageId);
            }
            LocalisationManager.AddLocale("En", "loading", "Loading");
            // The doubled backslash leaves a literal backslash-n in the text, which is expected to
            // become a real line break when applied.
            LocalisationManager.AddLocale("Es", "loading", "Cargando\\nespera");
            LocalisationManager.AddLocale("Es", "arena_label", "Arena {0}");
            LocalisationManager.AddLocale("Ja", "loading", "Rōdingu");
            var text = new GameObject("Label").AddComponent<TextMeshProUGUI>();

            Assert.True(LocalisationManager.SetLanguage("Es"));
            text.ApplyLocale("loading");
            Assert.Equal("Cargando\nespera", text.text);
            text.ApplyLocale("arena_label", 3);
            Assert.Equal("Arena 3", text.text);
            // Keys with no text in the current language fall back: option_accept to a built-in
            // text, and news_panel_header to the key itself.
            Assert.Equal("OK", LocalisationManager.GetLocale("option_accept"));
            Assert.Equal("news_panel_header", LocalisationManager.GetLocale("news_panel_header"));

            // Selecting by SystemLanguage should map Japanese to the Ja id and store the choice in
            // PlayerPrefs.
            Assert.True(LocalisationManager.SetLanguage(SystemLanguage.Japanese));
            Assert.Equal("Rōdingu", LocalisationManager.GetLocale("loading"));
            Assert.Equal(new object[] { "Es", "Ja" }, announced);
            Assert.Equal("Ja", PlayerPrefs.GetString("selected_language_id", ""));
        }

        [Fact]
        public void LocalisationRefusesUnknownLanguagesAndFallsBackBeforeAnyIsSet()
        {
            // Even with no language set, general_error_title has a built-in text and an unknown
            // key returns itself.
            Assert.Equal("Oops!", LocalisationManager.GetLocale("general_error_title"));
            Assert.Equal("squad", LocalisationManager.GetLocale("squad"));

            // Both AddLanguage calls are expected to return 1. Fr is never added, so a locale for
            // it and both forms of SetLanguage fail, and no language becomes current. Setting the
            // current language again also returns false.
            Assert.Equal(1, LocalisationManager.AddLanguage("En"));
            Assert.Equal(1, LocalisationManager.AddLanguage("Jp"));
            Assert.False(LocalisationManager.AddLocale("Fr", "loading", "Chargement"));
            Assert.False(LocalisationManager.SetLanguage("Fr"));
            Assert.False(LocalisationManager.SetLanguage(SystemLanguage.French));
            Assert.Null(LocalisationManager.CurrentLanguageId);

            LocalisationManager.AddLocale("En", "loading", "Loading");
            Assert.True(LocalisationManager.SetLanguage("En"));
            Assert.False(LocalisationManager.SetLanguage("En"));
        }

        [Fact]
        public void LoadPrefabTakesTheAssetCacheFirstThenResources()
        {
            const string overlayPath = "Prefabs/GenericUI/DisableOverlay";
            const string bundledPath = "Prefabs/Bundled/Only";
            var bundled = new GameObject("Bundled");
            // The overlay loads from Resources without being cached. Passing true on the next load
            // caches that same object, which AssetManager then serves.
            var overlay = UnityObjectUtils.LoadPrefab<GameObject>(overlayPath);
            Assert.NotNull(overlay.GetComponent<Image>());
            Assert.False(AssetManager.HasObject(overlayPath));
            Assert.Same(overlay, UnityObjectUtils.LoadPrefab<GameObject>(overlayPath, true));
            Assert.Same(overlay, AssetManager.GetObject<GameObject>(overlayPath));

            // A cached object wins over Resources. Asking for it as another type, or for a path
            // found in neither place, yields null.
            AssetManager.CacheObject(bundledPath, bundled);
            Assert.Same(bundled, UnityObjectUtils.LoadPrefab<GameObject>(bundledPath));
            Assert.Null(UnityObjectUtils.LoadPrefab<Image>(bundledPath));
            Assert.Null(UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/Nowhere"));
            var copy = UnityObjectUtils.InstantiatePrefab<GameObject>(overlayPath);
            Assert.NotSame(overlay, copy);
            Assert.NotNull(copy.GetComponent<Image>());
        }

        [Fact]
        public void CachingASpriteOverATextureKeepsBothAndOtherDuplicatesReplace()
        {
            var texture = new Texture2D(4, 4);
            var sprite = Sprite.Create(texture, new Rect(0, 0, 4, 4), Vector2.zero);
            var newer = new Texture2D(2, 2);
            AssetManager.CacheObject("arena_1", texture);
            // Caching a sprite on a key that holds a texture keeps the texture there and files the
            // sprite under the key plus _sprite.
            AssetManager.CacheObject("arena_1", sprite);
            Assert.Same(texture, AssetManager.GetObject<Texture2D>("arena_1"));
            Assert.Same(sprite, AssetManager.GetObject<Sprite>("arena_1_sprite"));
            Assert.Null(AssetManager.GetObject<Sprite>("arena_1"));
            Assert.False(AssetManager.HasObject<Sprite>("arena_1"));

            // A second texture on the same key replaces the first, and uncaching it by object
            // removes the key.
            AssetManager.CacheObject("arena_1", newer);
            Assert.Same(newer, AssetManager.GetObject<Texture2D>("arena_1"));
            Assert.True(AssetManager.UncacheObject(newer));
            Assert.False(AssetManager.HasObject("arena_1"));
        }

        [Fact]
        public void AFailedBundleDownloadReachesTheCallbackAndTheErrorEvent()
        {
            new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
            var errors = new List<object>();
            EventManager.On(AssetManager.EventAssetBundleLoadError, (source, uri, error) => errors.Add(uri));
            var calls = 0;
            AssetBundle received = null;
            // The download is expected to fail here. The callback must run once with no bundle,
            // the error event must carry the URI, and no bundle named ui is stored. Three more
            // frames give any second callback a chance to appear.
            AssetManager.LoadAssetBundle("http://127.0.0.1:9/asset_bundles/linux/ui",
                PostLoadAssetBundleActionType.CacheAndLoadAll, 3, (www, bundle) =>
                {
                    calls++;
                    received = bundle;
                });
            RunUntil(() => calls > 0, "the download did not end");
            FrameLoop.Tick(3);

            Assert.Equal(1, calls);
            Assert.Null(received);
            Assert.Equal(new object[] { "http://127.0.0.1:9/asset_bundles/linux/ui" }, errors);
            Assert.Null(AssetManager.GetAssetBundle("ui"));
        }

        [Fact]
        public void AnalyticEventsPairTheirDataAndGetTheCustomProperties()
        {
            var seen = new List<Dictionary<string, object>>();
            // The processor records a copy of the paired data before adding its own property, so
            // seen holds only what LogEvent built.
            AnalyticManager.SetCustomPropertyProcessor(data =>
            {
                seen.Add(new Dictionary<string, object>(data));
                data.Add("u:level", "3");
            });
            try
            {
                // Values pair with the names before them; the trailing dangling name has no value
                // and is dropped.
                AnalyticManager.LogEvent("bootstrap_step", "step", 4, "time", 1.5f, "dangling");
                AnalyticManager.LogEvent("news_open");
                // With Analytics disabled the event should not reach the processor. The finally
                // block re-enables Analytics for later tests.
                UnityEngine.Analytics.Analytics.enabled = false;
                AnalyticManager.LogEvent("ignored", "a", 1);
            }
            finally
            {
                UnityEngine.Analytics.Analytics.enabled = true;
            }

            Assert.Equal(2, seen.Count);
            Assert.Equal(new Dictionary<string, object> { { "step", 4 }, { "time", 1.5f } }, seen[0]);
            Assert.Empty(seen[1]);
        }

        [Fact]
        public void ScreenPointsMeetTheGroundThroughTheMainCamera()
        {
            // The MainCamera tag makes it Unity's main camera. It sits ten units up at x 3, z -2,
            // facing straight down, before InputUtils.Init runs.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            camera.transform.position = new Vector3(3f, 10f, -2f);
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            InputUtils.Init();

            // The ray through the screen centre goes straight down and meets y = 0 at (3, 0, -2).
            Assert.True(InputUtils.GetXZPlaneInputWorldPosition(new Vector3(Screen.width / 2f, Screen.height / 2f),
                out var ground));
            Assert.Equal(3f, ground.x, 3);
            Assert.Equal(0f, ground.y);
            Assert.Equal(-2f, ground.z, 3);

            // Facing straight up, the ray never meets the ground plane, so the call returns false.
            camera.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
            Assert.False(InputUtils.GetXZPlaneInputWorldPosition(new Vector3(Screen.width / 2f, Screen.height / 2f),
                out ground));
        }

        [Fact]
        public void LocalNotificationsAreScheduledAndCancelledById()
        {
            // Each call returns an id that keys EtceteraAndroid.ScheduledNotifications, where the
            // delay and subtitle can be read back.
            var first = PlatformUtils.ScheduleLocalNotification("reward_notification_4", 3600, "Chest ready",
                "Your chest is open", "reward_notification_ticker");
            var second = PlatformUtils.ScheduleLocalNotification("reward_notification_5", 60, "Chest ready",
                "Another chest", "reward_notification_ticker");

            Assert.Equal(3600, EtceteraAndroid.ScheduledNotifications[first].secondsFromNow);
            Assert.Equal("Your chest is open", EtceteraAndroid.ScheduledNotifications[first].subtitle);
            // Cancelling by string id works once. The other notification is cancelled by its
            // returned id, which leaves none scheduled.
            Assert.True(PlatformUtils.CancelLocalNotificationById("reward_notification_4"));
            Assert.False(PlatformUtils.CancelLocalNotificationById("reward_notification_4"));
            Assert.True(PlatformUtils.CancelLocalNotification(second));
            Assert.Empty(EtceteraAndroid.ScheduledNotifications);
        }
    }
}
