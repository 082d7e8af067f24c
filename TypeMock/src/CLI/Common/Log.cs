 

/*
 * Sends error and message text to static events that start with empty handlers, so logging works
 * before anyone subscribes; the one-argument overload uses importance 1.
 */
namespace TypeMock.CLI.Common
{
	public class Log
	{
		static public event LogErrorDelegate OnLogError = delegate(string text){ return; };
		static public event LogMessageDelegate OnLogMessage = delegate(object importance, string text ) { return; };

		internal static void LogError(string text)
		{
			OnLogError(text);
		}


		internal static void LogMessage( object importance, string text)
		{
			OnLogMessage( importance, text);
		}

		internal static void LogMessage( string msg)
		{
			LogMessage( 1 , msg );
		}

		public delegate void LogErrorDelegate( string text );

		public delegate void LogMessageDelegate( object importance, string text);

	}
}
