// Stand-in for FinalBuilder's custom action COM interop (Interop.FB50CustomActionInterfaces),
// which no registry serves: the interfaces the actions implement and call, called members only.
namespace Interop.FB50CustomActionInterfaces
{
    public interface IFBCustomAction
    {
        bool OnValidate(IFBCustomActionValidateContext Context);
        bool OnExecute(IFBCustomActionExecuteContext Context);
        bool SupportsAbort();
        void AbortAction(IFBCustomActionExecuteContext Context);
    }

    public interface IFBCustomActionValidateContext
    {
    }

    public interface IFBCustomActionExecuteContext
    {
        IFBCustomActionProperties Properties { get; }
        void SendLogMessage(string Message);
    }

    /// <summary>The step's properties; COM's indexed properties reach C# as get_ methods.</summary>
    public interface IFBCustomActionProperties
    {
        string get_PropertyAsString(string PropertyName);
        bool get_PropertyAsBoolean(string PropertyName);
    }
}
