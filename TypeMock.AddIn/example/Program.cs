/*
 * Runs the add-in infrastructure against an in-memory IDE. It builds a placement tree (the Tools
 * bar, a Typemock menu at position 1, one HelloButton) and walks it to add the menu and then a
 * command with its button. It runs that button through the registry by its full command name. It
 * then registers a command that has no button, binds a shortcut to it, reads the shortcut back and
 * runs the command. Finally it disconnects the add-in and prints what remains on the Tools bar and
 * in the command list. ItemToAdd is set before each button is created because the context carries
 * the item being placed, and SetPicture, for one, reads the button type's assembly through it.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using TypeMock.AddIn.Common;
using TypeMock.AddIn.Infrastructure;
using TypeMock.AddIn.Infrastructure.Extensions.DTE;
using TypeMock.AddIn.Infrastructure.ShellConfigItems;
using VisualStudio.StandIn;

namespace AddInExample
{
    /// <summary>
    /// An add-in, as the IDE would load it, placing a button and a command through the add-in
    /// infrastructure, running them, and removing them on disconnection.
    /// </summary>
    public static class Program
    {
        public class HelloButton : AddinButtonBase
        {
            public override void OnConnect() { Console.WriteLine("HelloButton connected"); }
            public override void Execute() { Console.WriteLine("Hello from the add-in's button"); }
        }

        public class ShowLogCommand : CommandHandler
        {
            public override void Execute() { Console.WriteLine("ShowLog command runs"); }
        }

        public static void Main()
        {
            var ide = new Ide();
            EnvDTE.AddIn addIn = ide.LoadAddIn("Typemock.Addin2005.Connect");
            var context = new AddinCreatorContext { ApplicationObject = ide.Dte, AddInInstance = addIn, Commands = (Commands2)ide.Dte.Commands };
            var settings = new LocationSettings().UnderCommandBar("Tools").UnderMenu("Typemock", 1).PlaceButton<HelloButton>(ButtonVisuals.StartsNewGroup);

            var root = (CommandBarConfigItem)settings.RootItem;
            // The root item's name, "Tools", picks the popup that the IDE's menu bar already
            // holds, and the new menu goes under that popup's CommandBar.
            var tools = (CommandBarPopup)((CommandBars)ide.Dte.CommandBars)["MenuBar"].Controls[root.Name];
            Console.WriteLine("Tools before: " + string.Join(", ", ide.Captions(tools.CommandBar)));
            foreach (MenuConfigItem menuItem in root.Subitems)
            {
                var menu = (CommandBarPopup)CommandBarPopupExtensions.AddMenu(tools, menuItem.Name, menuItem.Index, context, menuItem.IconName);
                foreach (ButtonConfigItem item in menuItem.Subitems)
                {
                    context.ItemToAdd = item;
                    CommandBarPopupExtensions.CreateCommandAndButtonWithIcon(menu, item.ButtonType.Name, "Say hello", "Says hello", null, item.ButtonType, context, 1, item.Visuals);
                }
                Console.WriteLine(menuItem.Name + " menu: " + string.Join(", ", ide.Captions(menu.CommandBar)));
            }
            Console.WriteLine("Tools after placing: " + string.Join(", ", ide.Captions(tools.CommandBar)));
            // The name has the form GetCommandName builds, the add-in's ProgID joined to the
            // button type's name: "Typemock.Addin2005.Connect" + "." + "HelloButton".
            AddinButtonRegistry.GetActionByName("Typemock.Addin2005.Connect.HelloButton").Execute();

            // AddNamedCommand2 takes the context GUIDs by ref, so it needs a variable even when
            // there are none to give.
            object[] contextGuids = null;
            Command showLog = context.Commands.AddNamedCommand2(addIn, "ShowLog", "Show log", "Shows the log", true, 59, ref contextGuids, 3, 3, vsCommandControlType.vsCommandControlTypeButton);
            showLog.Bindings = new object[] { "Global::Ctrl+Shift+L" };
            AddinButtonRegistry.RegisterCommand(showLog, new ShowLogCommand { CommandName = "ShowLog", AddInInstance = addIn });
            Console.WriteLine("ShowLog shortcut: " + AddinButtonRegistry.GetCommandShortcut("ShowLog"));
            // showLog.Name is the full name the IDE forms, "Typemock.Addin2005.Connect.ShowLog",
            // while the shortcut above was looked up by the short "ShowLog".
            AddinButtonRegistry.GetActionByName(showLog.Name).Execute();

            AddinButtonRegistry.OnDisconnection(addIn);
            Console.WriteLine("Tools after disconnection: " + string.Join(", ", ide.Captions(tools.CommandBar)));
            Console.WriteLine("Commands left: " + ide.Dte.Commands.Count);
        }
    }
}
