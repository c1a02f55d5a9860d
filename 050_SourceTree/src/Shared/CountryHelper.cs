/*
 * Builds a map from English region names to two-letter ISO region codes by walking every specific
 * culture's region, and reports the code for the current culture's region.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SourceTree.Shared
{
	[Obsolete("Former SourceTreeShared class")]
	public class CountryHelper
	{
		public static Dictionary<string, string> GetCountries()
		{
			var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
			var rtn = new Dictionary<string, string>(cultures.Length);
			foreach (var c in cultures)
			{
				try
				{
					var region = new RegionInfo(c.LCID);
					// Several cultures share a region, e.g. en-US and es-US both give "United
					// States" → "US", so the indexer overwrites instead of throwing on a duplicate
					// key.
					rtn[region.EnglishName] = region.TwoLetterISORegionName;
				}
				catch (Exception)
				{

				}
			}

			return rtn;
		}

		public static string GetCurrentCountryCode()
		{
			var region = new RegionInfo(CultureInfo.CurrentCulture.LCID);
			return region.TwoLetterISORegionName;
		}
	}
}
