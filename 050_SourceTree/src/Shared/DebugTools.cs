/*
 * Flattens an exception and its inner exceptions into one "Type: message" line per exception.
 */
using System;
using System.Text; 

namespace SourceTree.Shared
{
	[Obsolete("Former SourceTreeShared class")]
	public class DebugTools
	{
		public static string FullExceptionMessage(Exception e)
		{
			var sb = new StringBuilder();
			// The walk stops at the first exception with an empty message, and any inner
			// exceptions below it are left out.
			for (Exception ex = e; ex != null && !String.IsNullOrEmpty(ex.Message); ex = ex.InnerException)
			{
				sb.AppendFormat("{0}: {1}\n", ex.GetType().ToString(), ex.Message);
			}

			return sb.ToString();
		}
	}
}
