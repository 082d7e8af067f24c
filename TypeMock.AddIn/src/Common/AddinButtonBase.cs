using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using TypeMock.AddIn.Infrastructure;

namespace TypeMock.AddIn.Common
{
    /// <summary>
    /// Base of the add-in's button types; AddinButtonRegistry creates one for each button placed.
    /// </summary>
    public abstract class AddinButtonBase : IExecuter
    {
        public CommandBarButton RelatedButton { get; set; }
        public EnvDTE.AddIn AddinInstance { get; set; }
        public DTE2 ApplicationObject { get; set; }
        public CommandBarPopup ParentCommandBar { get; set; }
        public AddinCreatorContext CreatorContext { get; set; }

        public virtual void OnConnect()
        {
        }

        public virtual void OnDisconnect()
        {
        }

        /// <summary>
        /// The IDE's full name of this button's command: the add-in's ProgID and the type's name.
        /// </summary>
        public virtual string GetCommandName()
        {
            return AddinInstance.ProgID + "." + GetType().Name;
        }

        public abstract void Execute();
    }
}
