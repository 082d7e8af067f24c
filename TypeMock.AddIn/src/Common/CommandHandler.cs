using EnvDTE;

namespace TypeMock.AddIn.Common
{
    /// <summary>
    /// Base of the add-in's commands that have no button; AddinButtonRegistry.RegisterCommand links
    /// one to its IDE command.
    /// </summary>
    public abstract class CommandHandler : IExecuter
    {
        public string CommandName { get; set; }
        public Command RelatedCommand { get; set; }
        public EnvDTE.AddIn AddInInstance { get; set; }

        public abstract void Execute();
    }
}
