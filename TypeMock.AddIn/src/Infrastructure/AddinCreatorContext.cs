using EnvDTE;
using EnvDTE80;
using TypeMock.AddIn.Infrastructure.ShellConfigItems;

namespace TypeMock.AddIn.Infrastructure
{
    /// <summary>
    /// What placing a button needs: the IDE's objects, this add-in, and the item being placed.
    /// </summary>
    public class AddinCreatorContext
    {
        public DTE2 ApplicationObject { get; set; }
        public EnvDTE.AddIn AddInInstance { get; set; }
        public Commands2 Commands { get; set; }
        public ButtonConfigItem ItemToAdd { get; set; }
    }
}
