/*
 * Tells whether at least a given period has elapsed since a base time, using local time.
 */
using System;

namespace SourceTree.Utils
{
	public static class TimeHelper
	{
		public static bool HasTimePeriodPassed(DateTime baseDateTime, System.TimeSpan period)
		{
			TimeSpan delta;
			try
			{
				var now = DateTime.Now;
				// A base time in the future counts as not passed, whatever the period.
				if (now < baseDateTime)
				{
					return false;
				}

				delta = now - baseDateTime;
			}
			catch (Exception)
			{
				// Any failure counts as the period having passed.
				delta = TimeSpan.MaxValue;
			}

			return delta >= period;
		}
	}
}
