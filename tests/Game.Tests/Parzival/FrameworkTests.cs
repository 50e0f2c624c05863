/*
 * Exercises the Parzival framework's coroutine runner, object persistence, event bus,
 * server-offset clock and rooster counters. Each test drives one of them through its public calls
 * and then checks what it returned or recorded. Tests that span time advance frames with
 * FrameLoop.Tick. Event tests collect callback arguments into lists so that both order and count
 * can be compared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Persistence;
using Pellabex.Parzival.Rooster;
using UnityEngine;
using Xunit;

namespace Game.Tests.Parzival
{
    public class FrameworkTests : EngineTest
    {
        /// <summary>
        /// Marked serializable so that PersistenceManager.SetObject accepts it; the list field
        /// checks that a collection survives the round trip.
        /// </summary>
        [Serializable]
        public class SavedProgress
        {
            public int level;
            public List<int> scores;
        }

        /// <summary>
        /// Same kind of field but without [Serializable], and SetObject is expected to refuse it.
        /// </summary>
        public class Unmarked
        {
            public int level;
        }

        private static IEnumerator WaitThenMark(List<string> log)
        {
            log.Add("started");
            yield return new WaitForSeconds(0.5f);
            log.Add("done");
        }

        [Fact]
        public void CoroutineManagerRunsAnExternalCoroutineOverFrames()
        {
            new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
            var log = new List<string>();

            CoroutineManager.Instance.StartExternalCoroutine(WaitThenMark(log));
            // Three frames are expected to be too short for the half-second wait, and six frames
            // in all to be long enough.
            FrameLoop.Tick(3);
            Assert.Equal(new[] { "started" }, log);
            FrameLoop.Tick(3);
            Assert.Equal(new[] { "started", "done" }, log);
        }

        [Fact]
        public void PersistenceManagerSavesAndLoadsAnObjectAndRefusesAnUnserializableOne()
        {
            Assert.True(PersistenceManager.SetObject("progress", new SavedProgress { level = 4, scores = new List<int> { 3, 5 } }));
            var loaded = PersistenceManager.GetObject<SavedProgress>("progress");

            Assert.Equal(4, loaded.level);
            Assert.Equal(new[] { 3, 5 }, loaded.scores);
            Assert.Null(PersistenceManager.GetObject<SavedProgress>("missing"));
            Assert.False(PersistenceManager.SetObject("unmarked", new Unmarked()));
        }

        [Fact]
        public void EventManagerRunsOnceCallbacksOnlyOnceAndPersistentOnesEveryTime()
        {
            var calls = new List<string>();
            Action<object, object, object> once = (s, a, b) => calls.Add("once:" + a);
            Action<object, object, object> always = (s, a, b) => calls.Add("on:" + a);
            // Both callbacks are on one event. The once callback should fire only for the first
            // dispatch and the persistent one until it is unregistered, so dispatch 3 reaches
            // neither.
            EventManager.Once("Test.Event", once);
            EventManager.On("Test.Event", always);

            EventManager.Dispatch(this, "Test.Event", 1);
            EventManager.Dispatch(this, "Test.Event", 2);
            EventManager.Unregister("Test.Event", always);
            EventManager.Dispatch(this, "Test.Event", 3);

            Assert.Equal(new[] { "once:1", "on:1", "on:2" }, calls);
        }

        [Fact]
        public void DateUtilsAppliesTheServerOffset()
        {
            DateUtils.SetServerDateOffset(TimeSpan.FromHours(2));

            // A positive offset is expected to be subtracted from UTC now; the five-second range
            // absorbs the time between the two reads.
            var expected = DateTime.UtcNow - TimeSpan.FromHours(2);
            Assert.InRange((DateUtils.UtcNowWithServerOffset - expected).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void RoosterManagerKeepsCountersInPlayerPrefsAndAnnouncesChanges()
        {
            var announced = new List<object>();
            var key = RoosterManager.GetRoosterPlayerPrefKey("news");
            EventManager.On(key, (s, id, count) => announced.Add(count));

            // Trace: setting 0 announces nothing and setting 2 announces 2. The first two consumes
            // announce 1 and 0. The third consume, at zero, neither announces nor goes below zero,
            // so PlayerPrefs holds 0 under the same key the event uses.
            RoosterManager.UpdateRooster("news", 0);
            RoosterManager.UpdateRooster("news", 2);
            RoosterManager.ConsumeRooster("news");
            RoosterManager.ConsumeRooster("news");
            RoosterManager.ConsumeRooster("news");

            Assert.Equal(0, PlayerPrefs.GetInt(key));
            Assert.Equal(new object[] { 2, 1, 0 }, announced);
        }
    }
}
