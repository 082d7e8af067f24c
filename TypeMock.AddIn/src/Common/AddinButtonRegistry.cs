/*
 * Keeps static maps from Visual Studio command names to the objects that act on them: command
 * handlers added with RegisterCommand, and button objects created by reflection in
 * RegisterAddinButton. GetActionByName resolves a command name to one of these, trying handlers
 * first. GetCommandShortcut follows a handler's own name back to its related command and reads the
 * first key binding. OnDisconnection tears down one add-in instance's buttons, their commands and
 * emptied parent popups, and then its handlers' commands.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.CommandBars;
using EnvDTE;
using TypeMock.AddIn.Infrastructure;
using TypeMock.AddIn.Infrastructure.ShellConfigItems;
using TypeMock.AddIn.Infrastructure.Extensions.DTE;
using System.Runtime.InteropServices;
using EnvDTE80;

namespace TypeMock.AddIn.Common
{
    public static class AddinButtonRegistry
    {
        private static readonly Dictionary<string, AddinButtonBase> addinButtonMap = new Dictionary<string, AddinButtonBase>();
        /// <summary>
        /// Keyed by the related DTE command Name; registering the same name again replaces the
        /// earlier handler.
        /// </summary>
        private static Dictionary<string, CommandHandler> addinCommandMap = new Dictionary<string, CommandHandler>();
        /// <summary>
        /// Maps a handler's own CommandName to the DTE command name it was registered under,
        /// letting GetCommandShortcut reach addinCommandMap from a handler name.
        /// </summary>
        private static readonly Dictionary<string, string> commandNameToRelatedCommandName = new Dictionary<string, string>();

        public static void RegisterCommand(Command relatedCommand, CommandHandler command)
        {
            RegisterCommand(addinCommandMap, commandNameToRelatedCommandName, relatedCommand, command);
        }

        private static void RegisterCommand(
            IDictionary<string, CommandHandler> commandMap,
            IDictionary<string, string> commandNameToRelatedCommandName,
            Command relatedCommand,
            CommandHandler command)
        {
            // Both indexer writes overwrite rather than throw on duplicates; the handler keeps its
            // command so shortcut lookup and deletion can reach it later.
            commandMap[relatedCommand.Name] = command;
            commandNameToRelatedCommandName[command.CommandName] = relatedCommand.Name;
            command.RelatedCommand = relatedCommand;
        }

        public static string GetCommandShortcut(string commandName)
        {
            // Throws KeyNotFoundException if commandName was never registered.
            var relatedCommandName = commandNameToRelatedCommandName[commandName];
            CommandHandler command = addinCommandMap[relatedCommandName];
            // Bindings comes back as object and is cast to an array; an empty array means no
            // shortcut, so null is returned.
            var bindings = (object[]) command.RelatedCommand.Bindings;
            if (bindings.Length == 0)
            {
                return null;
            }
            return GetShortcutFromBinding(bindings[0]);
        }

        private static string GetShortcutFromBinding(object binding)
        {
            var bindingString = binding.ToString();
            // Keeps the text after the last "::", so a binding "Global::Ctrl+Shift+T" yields
            // "Ctrl+Shift+T"; with no "::" the index is -1 and only the first character is
            // dropped.
            int index = bindingString.LastIndexOf("::");
            return bindingString.Substring(index + 2);
        }

        public static void RegisterAddinButton(Type buttonType, CommandBarButton relatedButton,
            EnvDTE.Command relatedCommand, CommandBarPopup parentCommandBar, AddinCreatorContext context, string iconName,
            DTE2 appObj, EnvDTE.AddIn addinInstance)
        {
            RegisterCommandButton(buttonType, parentCommandBar, context, iconName, appObj, relatedButton, relatedCommand, addinInstance);
        }

        private static void RegisterCommandButton(Type buttonType, CommandBarPopup parentCommandBar, AddinCreatorContext context, string iconName, DTE2 appObj, CommandBarButton button, Command relatedCommand, EnvDTE.AddIn addinInstance)
        {
            // buttonType needs a public parameterless constructor and must derive from
            // AddinButtonBase, or this throws.
            AddinButtonBase newButton = (AddinButtonBase) Activator.CreateInstance(buttonType);

            // Every property is assigned before OnConnect runs, so OnConnect can rely on them.
            newButton.RelatedButton = button;
            button.SetPicture(context, iconName);
            newButton.AddinInstance = addinInstance;
            newButton.ApplicationObject = appObj;
            newButton.ParentCommandBar = parentCommandBar;
            newButton.CreatorContext = context;
            // connect it
            newButton.OnConnect();
            // Keyed by the DTE command name so GetActionByName finds this button when the command
            // executes.
            addinButtonMap[relatedCommand.Name] = newButton;
        }

        public static IExecuter GetActionByName(string commandName)
        {
            IExecuter invokingObject;
            // A handler wins over a button with the same name; if neither map has the name, the
            // button dictionary indexer throws KeyNotFoundException.
            if (addinCommandMap.ContainsKey(commandName))
            {
                invokingObject = addinCommandMap[commandName];
            }
            else
            {
                invokingObject = addinButtonMap[commandName];
            }
            return invokingObject;
        }

        public static void OnDisconnection(EnvDTE.AddIn addInInstance)
        {
            // Buttons are handled first, and each gets OnDisconnect before its control and command
            // are deleted.
            DeleteButtonsAndMenus(addInInstance);
            DeleteCommands(addInInstance);
        }

        private static void DeleteCommands(EnvDTE.AddIn addInInstance)
        {
            foreach (CommandHandler command in addinCommandMap.Values)
            {
                try
                {
                    // Only commands owned by this add-in instance are deleted; an exception from
                    // one delete is swallowed so the rest still run.
                    if (command.AddInInstance == addInInstance)
                    {
                        command.RelatedCommand.Delete();
                    }
                }
                catch
                {
                }
            }
        }

        private static void DeleteButtonsAndMenus(EnvDTE.AddIn addInInstance)
        {
            foreach (AddinButtonBase button in addinButtonMap.Values)
            {
                if (button.AddinInstance == addInInstance)
                {
                    button.OnDisconnect();
                    try
                    {
                        // A COMException from deleting the control is ignored so the command and
                        // popup cleanup below still runs.
                        button.RelatedButton.Delete(null);
                    }
                    catch (COMException)
                    {
                    }
                    button.ApplicationObject.Commands.Item(button.GetCommandName(), -1).Delete();
                    // HasButtons counts controls of any kind, so the popup is deleted only once it
                    // has no controls left.
                    if (!button.ParentCommandBar.HasButtons())
                    {
                        button.ParentCommandBar.Delete(null);
                    }
                }
            }
        }
    }
}
