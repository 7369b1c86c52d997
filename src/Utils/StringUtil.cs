/*
 * Static number-to-text helpers for the screens; the methods keep no state.
 */
using System;

namespace Utils
{
	public static class StringUtil
	{
		/// <summary>
		/// Seconds as "h:mm:ss", or "m:ss" under an hour; a negative time shows as zero.
		/// </summary>
		public static string TimeToString(long seconds)
		{
			var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
			// TotalHours rather than Hours, so 26 hours shows as 26:00:00 instead of wrapping at a
			// day.
			return time.TotalHours >= 1
				? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
				: string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
		}

		public static string TimeToString(float seconds)
		{
			// Rounds up, so 0.2 seconds shows as 0:01, not 0:00.
			return TimeToString((long)Math.Ceiling(seconds));
		}

		public static int SecondsToDays(long seconds)
		{
			// Integer division truncates toward zero, so 86399 gives 0.
			return (int)(seconds / 86400);
		}

		public static string WrapZeroFront(string value, int length)
		{
			return value.PadLeft(length, '0');
		}

		public static string DotFormat(int value)
		{
			return TextNumberDotDivider.Convert(value.ToString());
		}

		public static string ToRoman(int number)
		{
			var values = new[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
			var numerals = new[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
			var result = "";
			for (var i = 0; i < values.Length; i++)
			{
				// Greedy: 1994 takes M, CM, XC, IV and gives MCMXCIV; zero or a negative number
				// gives an empty string.
				while (number >= values[i])
				{
					result += numerals[i];
					number -= values[i];
				}
			}
			return result;
		}
	}
}
