// Stand-in for the maker's TalriTro.Log: one line per call on standard error.
using System;

namespace TalriTro.Log
{
	/// <summary>Severity of a log line.</summary>
	public enum MessageLevel
	{
		Debug,
		Normal,
		Warning,
		Error,
		Critical,
		Exception
	}

	/// <summary>Writes each message as one line to standard error.</summary>
	public static class Logging
	{
		public static void Add(string message)
		{
			Add(message, MessageLevel.Normal);
		}

		public static void Add(string message, MessageLevel level)
		{
			Console.Error.WriteLine("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
		}

		public static void Add(Exception exception)
		{
			Add(exception.ToString().Replace(Environment.NewLine, " | "), MessageLevel.Exception);
		}
	}
}
