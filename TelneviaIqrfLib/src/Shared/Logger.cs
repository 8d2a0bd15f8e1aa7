using System;

namespace Telnevia.Iqrf.Lib.Shared
{
	/// <summary>
	/// Writes log lines with their time on the console.
	/// </summary>
	public static class Logger
	{
		public static void WriteLog(string message)
		{
			Console.WriteLine("{0:HH:mm:ss.fff} {1}", DateTime.Now, message);
		}
	}
}
