/*
 * Contract for an action the registry hands back for a command name.
 */
namespace TypeMock.AddIn.Common
{
    public interface IExecuter
    {
        void Execute();
    }
}
