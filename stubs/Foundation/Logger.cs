// Replacement for the RENBEVIA.Foundation.Logger package: log lines go to the console.
using System;
using RENBEVIA.Foundation.Locator.Basic;

namespace RENBEVIA.Foundation.Logger
{
	public enum LogChannels
	{
		Default,
		Bluetooth,
	}

	public static class Log
	{
		public static void Message(string message, string tag = null, LogChannels channel = LogChannels.Default)
		{
			Write("I", message, tag, channel);
		}

		public static void Warning(string message, string tag = null, LogChannels channel = LogChannels.Default)
		{
			Write("W", message, tag, channel);
		}

		public static void Error(string message, string tag = null, LogChannels channel = LogChannels.Default)
		{
			Write("E", message, tag, channel);
		}

		public static void Exception(Exception exception, string message = null, LogChannels channel = LogChannels.Default, string tag = null)
		{
			Write("E", $"{message} {exception}".TrimStart(), tag, channel);
		}

		private static void Write(string level, string message, string tag, LogChannels channel)
		{
			Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {channel} {tag} {message}");
		}
	}
}

namespace RENBEVIA.Foundation.Logger.Droid
{
	public static class Logger
	{
		/// <summary>
		///     Log is static, so nothing is registered.
		/// </summary>
		public static void Init(IBasicServiceCollection serviceCollection, IBasicLocator locator)
		{
		}
	}
}
