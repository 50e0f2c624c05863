/*
 * Provides extension methods that let a TextMeshPro text or a plain string become a Locale and
 * pass through LocalisationManager.ApplyLocale. Locale is a read-only pair of a locale id and
 * optional format arguments.
 */
using System.Runtime.InteropServices;
using TMPro;

namespace Pellabex.Parzival.Localisation
{
	public static class LocalisationExtensions
	{
		public static void ApplyLocale(this TMP_Text text, Locale locale)
		{
			LocalisationManager.ApplyLocale(text, locale);
		}

		public static void ApplyLocale(this TMP_Text text, string localeId)
		{
			// With no extra arguments, the params parameter gets an empty array, so ApplyLocale
			// takes its unformatted path.
			LocalisationManager.ApplyLocale(text, new Locale(localeId));
		}

		public static void ApplyLocale(this TMP_Text text, string localeId, params object[] args)
		{
			LocalisationManager.ApplyLocale(text, new Locale(localeId, args));
		}

		public static Locale ToLocale(this string str)
		{
			return new Locale(str);
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Locale
	{
		public Locale(string localeId, params object[] args)
		{
			LocaleId = localeId;
			Arguments = args;
		}

		public string LocaleId { get; }
		public object[] Arguments { get; }
	}
}
