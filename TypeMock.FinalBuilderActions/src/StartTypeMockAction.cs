/*
 * Build action that copies the Link, LogLevel, LogPath and Target strings from the step's
 * properties onto a TypeMockStart and runs it. Its logging goes to this step's context, and the
 * Execute result decides whether the step succeeds.
 */
using TypeMock.CLI.Common;
using Interop.FB50CustomActionInterfaces;

namespace TypeMock.FinalBuilderActions
{
    public class StartTypeMockAction : IFBCustomAction
    {
        public bool OnValidate(IFBCustomActionValidateContext Context)
        {
            return true;
        }

        public bool OnExecute(IFBCustomActionExecuteContext Context)
        {
            LogListener.ListenForMessages(Context);
            TypeMockStart start = new TypeMockStart();
            start.Link = Context.Properties.get_PropertyAsString("Link");
            start.LogLevel = Context.Properties.get_PropertyAsString("LogLevel");
            start.LogPath = Context.Properties.get_PropertyAsString("LogPath");
            start.Target = Context.Properties.get_PropertyAsString("Target");


            // A null Link is replaced with an empty string, so start never receives a null Link.
            // The other three strings are passed on as read, even when they are null.
            if (start.Link == null) start.Link = "";
            return start.Execute();                        
    
        }
        public bool SupportsAbort()
        {
            return false;
        }
        
        public void AbortAction(IFBCustomActionExecuteContext Context)
        {
        }
    }
}
