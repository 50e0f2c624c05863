/*
 * Static string-keyed event bus. Handlers register with On for every dispatch, or with Once for
 * the next dispatch only. Dispatch calls the one-shot handlers, then the persistent ones, then the
 * global Event, which also receives the event name. All handler lists live in static dictionaries
 * shared by the whole process, with no locking.
 */
using System;
using System.Collections.Generic;

namespace Pellabex.Parzival.Event {
	public static class EventManager {
		private static readonly Dictionary<string, List<Action<object, object, object>>> OnceCallbacks =
			new Dictionary<string, List<Action<object, object, object>>>();

		private static readonly Dictionary<string, List<Action<object, object, object>>> Callbacks =
			new Dictionary<string, List<Action<object, object, object>>>();

		public delegate void EventEventHandler(string eventName, object source, object data0, object data1);

		public static event EventEventHandler Event;

		public static int Once(string eventName, Action<object, object, object> callback) {
			if (!OnceCallbacks.ContainsKey(eventName)) {
				OnceCallbacks[eventName] = new List<Action<object, object, object>>();
			}

			OnceCallbacks[eventName].Add(callback);
			// Returns the number of distinct event names that have one-shot handlers, not the
			// number of handlers for this event; On counts the same way.
			return OnceCallbacks.Count;
		}

		public static int On(string eventName, Action<object, object, object> callback) {
			if (!Callbacks.ContainsKey(eventName)) {
				Callbacks[eventName] = new List<Action<object, object, object>>();
			}

			Callbacks[eventName].Add(callback);
			return Callbacks.Count;
		}

		public static void Unregister(string eventName, Action<object, object, object> callback) {
			// List.Remove drops one occurrence, so a handler added twice needs two calls; emptied
			// lists stay in the dictionaries.
			if (OnceCallbacks.ContainsKey(eventName) && OnceCallbacks[eventName].Contains(callback))
				OnceCallbacks[eventName].Remove(callback);

			if (!Callbacks.ContainsKey(eventName)) {
				return;
			}

			if (Callbacks[eventName].Contains(callback)) {
				Callbacks[eventName].Remove(callback);
			}
		}

		public static void Dispatch(object source, string eventName, object data0 = null, object data1 = null) {
			if (OnceCallbacks.ContainsKey(eventName)) {
				// Handlers must not register or unregister for the event being dispatched, because
				// changing a list during foreach throws InvalidOperationException.
				foreach (var func in OnceCallbacks[eventName]) {
					func(source, data0, data1);
				}

				// The whole one-shot list for this name is dropped once it has run.
				OnceCallbacks.Remove(eventName);
			}

			if (Callbacks.ContainsKey(eventName)) {
				foreach (var func in Callbacks[eventName]) {
					func(source, data0, data1);
				}
			}

			if (Event == null) {
				return;
			}

			Event(eventName, source, data0, data1);
		}
	}
}
