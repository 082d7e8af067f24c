/*
 * Build action that reads a license key, a company name and an auto-deploy flag from the step's
 * properties. It hands them to a TypeMockRegister and uses that object's Execute result as the
 * step's outcome.
 */
using TypeMock.CLI.Common;
using Interop.FB50CustomActionInterfaces;

namespace TypeMock.FinalBuilderActions
{
    public class RegisterTypeMockAction : IFBCustomAction
    {
        public bool OnValidate(IFBCustomActionValidateContext Context)
        {
            // Validation always passes, so property values are first used only when the step runs.
            return true;
        }
        
        public bool OnExecute(IFBCustomActionExecuteContext Context)
        {
            // Hooking the log first means messages raised during Execute reach this step's
            // context.
            LogListener.ListenForMessages(Context);
            TypeMockRegister register = new TypeMockRegister();
            register.License = Context.Properties.get_PropertyAsString("LicenseKey");
            register.Company = Context.Properties.get_PropertyAsString("Company");
            register.AutoDeploy = Context.Properties.get_PropertyAsBoolean("AutoDeploy");
            return register.Execute();                        
    
        }
        public bool SupportsAbort()
        {
            // Abort is not supported, so AbortAction is left empty.
            return false;
        }
        
        public void AbortAction(IFBCustomActionExecuteContext Context)
        {
        }
    }
}
