/*
 * Build action that reads the Undeploy flag from the step's properties and runs a TypeMockStop
 * with it. Log output is sent to this step's context, and the Execute result is the step's
 * outcome.
 */
using TypeMock.CLI.Common;
using Interop.FB50CustomActionInterfaces;

namespace TypeMock.FinalBuilderActions
{
    public class StopTypeMockAction : IFBCustomAction
    {
        public bool OnValidate(IFBCustomActionValidateContext Context)
        {
            return true;
        }

        public bool OnExecute(IFBCustomActionExecuteContext Context)
        {
            // Subscribing before Execute sends stop-time messages to this step.
            LogListener.ListenForMessages(Context);
            TypeMockStop stop = new TypeMockStop();
            stop.Undeploy = Context.Properties.get_PropertyAsBoolean("Undeploy");
            return stop.Execute();            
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
