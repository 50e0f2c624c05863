/*
 * Static date helpers: Unix-time conversions from a 1970 epoch, a clock shifted by a process-wide
 * server offset, and formatting of durations with localised unit suffixes. The offset must be set
 * through SetServerDateOffset before UtcNowWithServerOffset reflects it.
 */
using System;
using Pellabex.Parzival.Localisation;

namespace Pellabex.Parzival.Date {
	public static class DateUtils {
		public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		public static DateTime UtcNow {
			get { return DateTime.UtcNow; }
		}

		public static DateTime UtcNowWithServerOffset {
			// The offset is subtracted, so an offset of +5 minutes gives a time 5 minutes behind
			// the local UTC clock; until it is set the offset is zero.
			get { return UtcNow - ServerDateOffset; }
		}

		public static TimeSpan ServerDateOffset { get; private set; }

		public static void SetServerDateOffset(TimeSpan serverDateOffset) {
			ServerDateOffset = serverDateOffset;
		}

		public static long DateTimeToUnixTimeStamp(DateTime date) {
			var diff = date.Ticks - UnixEpoch.Ticks;
			// Integer division truncates toward zero: 15,000,000 ticks (1.5 s) after the epoch
			// gives 1.
			diff /= TimeSpan.TicksPerSecond;
			return diff;
		}

		public static DateTime UnixTicksToDateTime(long ticks) {
			// The value is read as milliseconds since the epoch: 1500 gives one and a half seconds
			// after UnixEpoch.
			return UnixEpoch.AddMilliseconds(ticks);
		}

		public static TimeSpan SecondsToTimeSpan(int seconds) {
			return new TimeSpan(0, 0, seconds);
		}

		public static string SecondsToFormattedString(int seconds) {
			return TimespanToFormattedString(SecondsToTimeSpan(seconds));
		}

		public static string TimespanToFormattedString(TimeSpan timeSpan) {
			var hoursString = string.Empty;
			var minutesString = string.Empty;
			var secondsString = string.Empty;
			// Hours and seconds are exclusive: seconds appear only when the whole-hour count is
			// zero. 3725 s shows hours 1 and minutes 2 and drops the 5 seconds; 125 s shows
			// minutes 2 and seconds 5.
			if ((int)timeSpan.TotalHours > 0) {
				hoursString = string.Format("{0}{1}", (int)timeSpan.TotalHours, LocalisationManager.GetLocale("hour_short"));
			}else if (timeSpan.Seconds > 0) {
				secondsString = string.Format("{0}{1}", timeSpan.Seconds, LocalisationManager.GetLocale("second_short"));
			}

			if (timeSpan.Minutes > 0) {
				minutesString = string.Format("{0}{1}", timeSpan.Minutes, LocalisationManager.GetLocale("minute_short"));
			}

			// Empty parts keep their separating spaces, so 125 s gives a result that starts with a
			// space.
			return string.Format("{0} {1} {2}", hoursString, minutesString, secondsString);
		}
	}
}
