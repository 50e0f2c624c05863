/*
 * Sends analytics to both Firebase and Unity Analytics through static methods. Init checks
 * Firebase's dependencies and turns collection on, either at once or after an async repair. The
 * params form of LogEvent turns key/value pairs into a shared dictionary and passes it to the
 * dictionary form. That form converts each value to a Firebase parameter by type and sends it to
 * Firebase. It then merges in custom properties, runs the optional processor, logs a summary, and
 * sends the result to Unity. Every event method returns early while Unity Analytics is disabled,
 * so Firebase then gets no events either.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Analytics.Experimental;

namespace Pellabex.Parzival.Analytics
{
	public class AnalyticManager
	{
		/// <summary>
		/// Filled by AddCustomProperty; because Dictionary.Add is used, adding the same name twice
		/// throws.
		/// </summary>
		private static readonly Dictionary<string, object> customProperties = new Dictionary<string, object> ();

		/// <summary>
		/// Stays UnavailableOther until Init runs the check.
		/// </summary>
		private static Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;

		/// <summary>
		/// Runs last on every event dictionary, after custom properties are merged, and may change
		/// it.
		/// </summary>
		private static Action<IDictionary<string, object>> customPropertyProcessor;

		/// <summary>
		/// Shared by every call of the params overload; it is cleared at the start of each call,
		/// and the custom properties merged into it last only until the next call.
		/// </summary>
		private static readonly Dictionary<string, object> reusableEventData = new Dictionary<string, object> ();

		public static void Init ()
		{
			dependencyStatus = Firebase.FirebaseApp.CheckDependencies ();
			if (dependencyStatus != Firebase.DependencyStatus.Available)
			{
				// The task result is not inspected; collection is enabled only if the recheck
				// after the repair reports Available, and otherwise stays off.
				Firebase.FirebaseApp.FixDependenciesAsync ().ContinueWith (task =>
				{
					dependencyStatus = Firebase.FirebaseApp.CheckDependencies ();
					if (dependencyStatus == Firebase.DependencyStatus.Available)
					{
						Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled (true);
					}
				});
			}
			else
			{
				Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled (true);
			}
		}

		public static void SetUserId (string userId)
		{
			// When Unity Analytics is enabled, every call also sends a UserSignup event with the
			// Internal network; Firebase receives the id either way.
			if (UnityEngine.Analytics.Analytics.enabled)
			{
				UnityEngine.Analytics.Analytics.SetUserId (userId);
				AnalyticsEvent.UserSignup (AuthorizationNetwork.Internal, null);
			}

			Firebase.Analytics.FirebaseAnalytics.SetUserId (userId);
		}

		public static void AddCustomProperty (string propertyName, object propertyValue)
		{
			customProperties.Add (propertyName, propertyValue);

			// propertyValue must not be null: it is stored first, then ToString is called on it
			// for Firebase.
			Firebase.Analytics.FirebaseAnalytics.SetUserProperty (propertyName, propertyValue.ToString ());
		}

		public static void SetCustomPropertyProcessor (Action<IDictionary<string, object>> customPropertyProcessor)
		{
			AnalyticManager.customPropertyProcessor = customPropertyProcessor;
		}

		public static void LogEvent (string eventName, params object[] eventData)
		{
			if (!UnityEngine.Analytics.Analytics.enabled)
			{
				return;
			}

			reusableEventData.Clear ();

			var dataLength = eventData.Length;
			if (dataLength % 2 == 1)// Insufficient parameter count.
			{
				dataLength--;
			}

			// Even positions are keys (via ToString) and odd positions are values; for example,
			// ("level", 3, "won", true) gives {level: 3, won: true}. A repeated key throws from
			// Add.
			for (var i = 0; i < dataLength; i += 2)
			{
				reusableEventData.Add (eventData[i].ToString (), eventData[i+1]);
			}

			LogEvent (eventName, reusableEventData);
		}

		public static void LogEvent (string eventName, Dictionary<string, object> eventData = null)
		{
			if (!UnityEngine.Analytics.Analytics.enabled)
			{
				return;
			}

			// A null dictionary still sends the event, with no parameters.
			if (eventData == null)
			{
				eventData = new Dictionary<string, object>();
			}

			var indexInParameterArray = 0;
			// The array has one slot per key and is filled in the dictionary's key order.
			var parameters = new Firebase.Analytics.Parameter[eventData.Keys.Count];
			foreach (var key in eventData.Keys)
			{
				var data = eventData[key];
				if (data == null)
				{
					// A null value is sent as the text "null".
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, "null");
				}
				else if (data is string)
				{
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, (string)data);
				}
				else if (data is int)
				{
					// int, uint and long all become long; uint always fits because its maximum is
					// below long's.
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, Convert.ToInt64 (data));
				}
				else if (data is uint)
				{
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, Convert.ToInt64 (data));
				}
				else if (data is long)
				{
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, Convert.ToInt64 (data));
				}
				else if (data is float)
				{
					// float, decimal and double all become double, so a decimal can lose digits.
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, Convert.ToDouble (data));
				}
				else if (data is decimal)
				{
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, Convert.ToDouble (data));
				}
				else if (data is double)
				{
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, Convert.ToDouble (data));
				}
				else if (data is bool)
				{
					// A bool is sent as the integer 1 or 0.
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, ((bool)data) ? 1 : 0);
				}
				else
				{
					// Any other type, an enum for example, is sent as its ToString text.
					parameters[indexInParameterArray] = new Firebase.Analytics.Parameter (key, data.ToString ());
				}
				indexInParameterArray++;
			}

			Firebase.Analytics.FirebaseAnalytics.LogEvent (
				eventName,
				parameters
				);
			// Custom properties are added after the Firebase call, so Firebase does not get them
			// but the log and Unity Analytics do. This also changes the caller's dictionary; a key
			// already in it keeps its value.
			ApplyCustomProperties (eventData);
			// The summary includes the merged custom properties; for example,
			// "[AnalyticManager.LogEvent] sending win, level: 3".
			var logString = new StringBuilder ();
			logString.Append ($"[AnalyticManager.LogEvent] sending {eventName}");
			foreach (var key in eventData.Keys)
			{
				logString.Append ($", {key}: {eventData[key]}");
			}
			Log (logString.ToString ());

			// Unity receives the full merged dictionary, including the custom properties.
			AnalyticsEvent.Custom (eventName, eventData);
		}

		public static void LogIAP (
			string productId,
			decimal amount,
			string currency,
			string receiptPurchaseData,
			string signature)
		{
			if (!UnityEngine.Analytics.Analytics.enabled)
			{
				return;
			}

			UnityEngine.Analytics.Analytics.Transaction (productId,
			                                             amount,
			                                             currency,
			                                             receiptPurchaseData,
			                                             signature);

			// Firebase receives a fixed "iap" event, with the decimal amount narrowed to float.
			Firebase.Analytics.FirebaseAnalytics.LogEvent (
				"iap",
				new Firebase.Analytics.Parameter ("productId", productId),
				new Firebase.Analytics.Parameter ("amount", (float)amount),
				new Firebase.Analytics.Parameter ("currency", currency),
				new Firebase.Analytics.Parameter ("receiptPurchaseData", receiptPurchaseData),
				new Firebase.Analytics.Parameter ("signature", signature)
				);
		}

		private static void ApplyCustomProperties (IDictionary<string, object> eventData)
		{
			foreach (var propertyName in customProperties.Keys)
			{
				// An event key with the same name as a custom property keeps the event's value.
				if (!eventData.ContainsKey (propertyName))
				{
					eventData.Add (propertyName, customProperties[propertyName]);
				}
			}

			// The processor sees the event data after the merge and can add, change or remove
			// entries.
			customPropertyProcessor?.Invoke (eventData);
		}

		/// <summary>
		/// Log, LogWarning and LogError pass straight to Unity's Debug.
		/// </summary>
		public static void Log (object message)
		{
			Debug.Log (message);
		}

		public static void LogWarning (object message)
		{
			Debug.LogWarning (message);
		}

		public static void LogError (object message)
		{
			Debug.LogError (message);
		}
	}
}
