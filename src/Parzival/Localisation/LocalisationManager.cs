/*
 * Keeps static tables of languages and of per-language text by locale id, selects a current
 * language, and looks up text for TextMeshPro labels. AddLocale accepts text only for languages
 * already registered with AddLanguage. SetLanguage also needs at least one AddLocale for the
 * language, because it reads that table directly. SetLanguage then switches the active table and
 * announces the change through EventManager and OnSetLanguage. A missing entry falls back to a
 * small built-in English table and then to the id itself. The log methods have empty bodies, so
 * the warnings here produce no output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Parzival.Event;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Pellabex.Parzival.Localisation
{
	public delegate void SetLanguageEventHandler(string languageId);
	
	public static class LocalisationManager
	{
		/// <summary>
		/// Used both before any language is set and when the current language lacks an id.
		/// </summary>
		private static readonly Dictionary<string, string> hardcodedLocales = new Dictionary<string, string>
		{
			// General
			{LoadingLocaleId, "Loading"},
			{GeneralErrorTitleLocaleId, "Oops!"},
			{GeneralErrorBodyLocaleId, "Your server connection was interrupted... Give it another go?"},
			{OptionAcceptLocaleId, "OK"},
			{OptionCancelLocaleId, "Cancel"},
			{MaintenanceTitleLocaleId, "Maintenance"},
			{MaintenanceBodyLocaleId, "Sorry for the inconvenience but we are\nperforming some maintenance at the moment."},
			{BanTitleLocaleId, "Oops!"},
			{BanBodyLocaleId, "Your server connection was interrupted..."},
		};

		public static event SetLanguageEventHandler OnSetLanguage;

		/// <summary>
		/// Maps a language id to its SystemLanguage, and each id appears only once.
		/// </summary>
		private static readonly Dictionary<string, SystemLanguage> languages = new Dictionary<string, SystemLanguage>();
		/// <summary>
		/// Maps a language id to that language's table of locale id to text.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<string, string>> locales = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>
		/// Points at the inner table in locales for CurrentLanguageId.
		/// </summary>
		private static Dictionary<string, string> currentLocales;

		public static string CurrentLanguageId { get; private set; }
		
		private static Dictionary<string, int> acc;

		/// <summary>
		/// An unmapped id such as "Nl" is only warned about and not added, and the returned count
		/// stays the same.
		/// </summary>
		public static int AddLanguage(string languageId)
		{
			SystemLanguage systemLanguage;
			switch (languageId)
			{
				case "ZhSi":
					systemLanguage = SystemLanguage.ChineseSimplified;
					break;
				case "ZhTr":
					systemLanguage = SystemLanguage.ChineseTraditional;
					break;
				case "Es":
					systemLanguage = SystemLanguage.Spanish;
					break;
				case "En":
					systemLanguage = SystemLanguage.English;
					break;
				case "Ar":
					systemLanguage = SystemLanguage.Arabic;
					break;
				case "Pt":
					systemLanguage = SystemLanguage.Portuguese;
					break;
				case "Ru":
					systemLanguage = SystemLanguage.Russian;
					break;
				case "Ja":
					systemLanguage = SystemLanguage.Japanese;
					break;
				case "De":
					systemLanguage = SystemLanguage.German;
					break;
				case "Ko":
					systemLanguage = SystemLanguage.Korean;
					break;
				case "Fr":
					systemLanguage = SystemLanguage.French;
					break;
				case "Tr":
					systemLanguage = SystemLanguage.Turkish;
					break;
				case "It":
					systemLanguage = SystemLanguage.Italian;
					break;
				default:
					systemLanguage = SystemLanguage.Unknown;
					break;
			}

			if (systemLanguage == SystemLanguage.Unknown)
			{
				LogWarning(
					$"[LocalisationManager.AddLanguage] missing language id {languageId} mapping");

				return languages.Count;
			}
			return AddLanguage(languageId, systemLanguage);
		}

		public static int AddLanguage(string languageId, SystemLanguage language)
		{
			if (languages.ContainsKey(languageId))
			{
				LogWarning(
					$"[LocalisationManager.AddLanguage] overriding language id {languageId} with language {language}");
			}

			// The indexer replaces an existing key, so the warning above is followed by an
			// override.
			languages[languageId] = language;

			return languages.Count;
		}

		public static bool HasLanguage(SystemLanguage language)
		{
			// Scans every registered language, so the cost grows with the number of languages.
			return languages.Values.Contains(language);
		}

		public static bool HasLanguage(string languageId)
		{
			return languages.ContainsKey(languageId);
		}

		public static bool SetLanguage(SystemLanguage language)
		{
			// When two ids share a SystemLanguage, the first match in dictionary order is
			// selected.
			foreach (string languageId in languages.Keys)
			{
				if (languages[languageId] == language)
				{
					return SetLanguage(languageId);
				}
			}

			LogWarning($"[LocalisationManager.AddLocale] missing language {language}");

			return false;
		}

		public static bool SetLanguage(string languageId)
		{
			// The id is saved before any check, so even an unknown id or the current id is written
			// to PlayerPrefs.
			PlayerPrefs.SetString("selected_language_id", languageId);
			PlayerPrefs.Save();
			
			if (languageId == CurrentLanguageId)
			{
				LogWarning(
					$"[LocalisationManager.SetLanguage] language {languageId} is current language already");
				return false;
			}

			if (!languages.ContainsKey(languageId))
			{
				LogWarning($"[LocalisationManager.SetLanguage] missing language with id {languageId}");
				return false;
			}

			CurrentLanguageId = languageId;
			// Throws if the language was registered but never received a locale, because this
			// indexer has no fallback.
			currentLocales = locales[CurrentLanguageId];
			
			// The EventManager dispatch runs before the C# event, and both receive the new id.
			EventManager.Dispatch(null, EventSetLanguage, languageId);
			
			OnSetLanguage?.Invoke(languageId);
			
			return true;
		}

		public static bool AddLocale(string languageId, string localeId, string locale)
		{
			if (!languages.ContainsKey(languageId))
			{
				LogWarning(
					$"[LocalisationManager.AddLocale] missing language {languageId} adding locale {localeId}");
				return false;
			}

			// The inner table is created lazily on the first text for a language.
			if (!locales.ContainsKey(languageId))
			{
				locales.Add(languageId, new Dictionary<string, string>());
			}

			Dictionary<string, string> localisedText = locales[languageId];

			if (localisedText.ContainsKey(localeId))
			{
				LogWarning(
					$"[LocalisationManager.AddLocale] overriding locale {localeId} with language id {languageId}");
			}

			// Turns the two characters backslash and n in loaded text into real newlines, so
			// "a\\nb" displays on two lines.
			localisedText[localeId] = locale.Replace("\\n", "\n");

			return true;
		}

		public static string GetLocale(string localeId)
		{
			if (string.IsNullOrWhiteSpace(CurrentLanguageId))
			{
				LogWarning("[LocalisationManager.GetLocale] no language was set");
				// For example, before SetLanguage, "option_cancel" returns "Cancel", while an
				// unknown id such as "foo" returns "foo".
				return hardcodedLocales.ContainsKey(localeId) ? hardcodedLocales[localeId] : localeId;
			}

			if (currentLocales.ContainsKey(localeId))
			{
				return currentLocales[localeId];
			}

			LogWarning($"[LocalisationManager.GetLocale] missing locale with id {localeId}");

			return hardcodedLocales.ContainsKey(localeId) ? hardcodedLocales[localeId] : localeId;
		}

		public static string GetFormattedLocale(string localeId, params object[] args)
		{
			string locale = GetLocale(localeId);

			// Formats only non-blank text; for example, "{0} gold" with 5 gives "5 gold". Blank
			// text returns the id.
			return !string.IsNullOrWhiteSpace(locale) ? string.Format(locale, args) : localeId;
		}

		public static void ApplyLocale(TMP_Text text, Locale locale)
		{
			// Null or empty arguments skip string.Format, so braces in plain text are shown as
			// written.
			if (locale.Arguments == null || locale.Arguments.Length == 0)
			{
				ApplyLocaleId(text, locale.LocaleId);
			}
			else
			{
				ApplyFormattedLocaleId(text, locale.LocaleId, locale.Arguments);
			}
		}

		public static void ApplyLocaleId(this TMP_Text text, string localeId)
		{
			text.text = GetLocale(localeId);
		}

		public static void ApplyFormattedLocaleId(this TMP_Text text, string localeId, params object[] args)
		{
			text.text = GetFormattedLocale(localeId, args);
		}

		public static void ApplyLiteral(this TMP_Text text, string textBody)
		{
			text.text = textBody;
		}

		public static void Log(object message)
		{
		}

		public static void LogWarning(object message)
		{
		}

		public static void LogError(object message)
		{
		}
		
		public const string LoadingLocaleId = "loading";
		
		public const string GeneralErrorTitleLocaleId = "general_error_title";
		public const string GeneralErrorBodyLocaleId = "general_error_body";
		public const string OptionAcceptLocaleId = "option_accept";
		public const string OptionCancelLocaleId = "option_cancel";
		public const string MaintenanceTitleLocaleId = "maintenance_title";
		public const string MaintenanceBodyLocaleId = "maintenance_locale";
		public const string BanTitleLocaleId = "ban_title";
		public const string BanBodyLocaleId = "ban_locale";
		
		public const string SoftCurrencyPriceLocaleId = "soft_currency_price";
		public const string HardCurrencyPriceLocaleId = "hard_currency_price";
		
		public const string HourShortLocaleId = "hour_short";
		public const string MinuteShortLocaleId = "minute_short";
		public const string SecondShortLocaleId = "second_short";
		
		/// <summary>
		/// Event name that SetLanguage dispatches through EventManager.
		/// </summary>
		public const string EventSetLanguage = "LocalisationManager.SetLanguage";
		
		public const string Placeholder = "Placeholder";
	}
}
