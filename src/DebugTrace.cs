/*
 * Trace output shared across the application domain: SetOut stores a writer under a domain-wide
 * key, and each Write or WriteLine sends the text to that writer, flushing at once, and then
 * always to the console as well.
 */
using System;
using System.IO;

namespace Belveza.DMS.EloNativeClient
{
	public static class DebugTrace
	{
		static public void SetOut(TextWriter writer)
		{
			System.AppDomain.CurrentDomain.SetData("DebugTrace.Output", writer);
		}

		static public void Write(string message)
		{
			TextWriter writer;

			writer = (TextWriter)System.AppDomain.CurrentDomain.GetData("DebugTrace.Output");                               
			if (writer != null)
			{
				writer.Write(message);
				writer.Flush();				
			}			
			Console.Write (message);
		}

		static public void Write(string format, params object[] args)
		{
			Write(string.Format(format, args));
		}

		static public void WriteLine(string message)
		{
			TextWriter writer;

			writer = (TextWriter)System.AppDomain.CurrentDomain.GetData("DebugTrace.Output");                               
			if (writer != null)
			{
				// The writer gets a fixed carriage-return line feed, while the console uses its
				// own line ending.
				writer.Write(message + "\r\n");
				writer.Flush();												
			}			
			Console.WriteLine (message);
		}

		static public void WriteLine(string format, params object[] args)
		{
			WriteLine(string.Format(format, args));
		}
	}
}
