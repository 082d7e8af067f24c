/*
 * Sends the error and message events raised by Log to the console and to the build step context
 * passed in most recently. The first call subscribes both handlers. Later calls only replace the
 * stored context, so each message goes to the latest context.
 */
using System;
using TypeMock.CLI.Common;

namespace TypeMock.FinalBuilderActions
{
    public class LogListener
    {
        
        static Interop.FB50CustomActionInterfaces.IFBCustomActionExecuteContext Context;
        static bool Subscribed;

        public static void ListenForMessages(Interop.FB50CustomActionInterfaces.IFBCustomActionExecuteContext context)
        {
            Context = context;
            // Returning here stops the handlers from being added a second time, which would log
            // every message twice.
            if (Subscribed) return;
            Subscribed = true;
            
            Log.OnLogError += delegate(string text)
            {
                Console.WriteLine(text);
                Context.SendLogMessage(text);
            };
            Log.OnLogMessage += delegate(object importance, string text)
            {
                // For example, importance High and text "done" give "High:done".
                string log = String.Format("{0}:{1}", importance, text);
                Console.WriteLine(log);
                Context.SendLogMessage(log);
            };
        }
    }
}
