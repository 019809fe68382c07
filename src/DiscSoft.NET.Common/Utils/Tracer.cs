/*
 * Prefixes each trace message with the local time to milliseconds and writes it through
 * System.Diagnostics.Trace; exceptions go through the same path, led by their location.
 */
using System;
using System.Diagnostics;

namespace DiscSoft.NET.Common.Utils
{
	/// <summary>
	/// Writes the helper's trace through System.Diagnostics.Trace
	/// </summary>
	public static class Tracer
	{
		public static void TraceWrite(string message)
		{
			// A message "opened" written at 14:03:07.250 comes out as "14:03:07.250 opened".
			Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
		}

		public static void TraceException(Exception e, string where)
		{
			// Concatenation calls the exception's ToString, which gives its type, message and
			// stack trace.
			TraceWrite(where + ": " + e);
		}
	}
}
