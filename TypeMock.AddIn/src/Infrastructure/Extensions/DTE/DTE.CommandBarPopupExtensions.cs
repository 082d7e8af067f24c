/*
 * Builds add-in UI on Visual Studio command bars. CreateCommandAndButtonWithIcon finds or creates
 * a named command. It then either re-registers an existing control with the same caption or adds a
 * new button through CreateCommandButton. Each path ends in
 * AddinButtonRegistry.RegisterAddinButton, which wires up the button object and its icon. AddMenu
 * adds a popup submenu at a given position, and HasButtons reports whether a popup still has
 * controls, which the registry checks during teardown.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using TypeMock.AddIn.Infrastructure.ShellConfigItems;
using vsCommandBarType = Microsoft.VisualStudio.CommandBars.MsoControlType;
using TypeMock.AddIn.Common;

namespace TypeMock.AddIn.Infrastructure.Extensions.DTE
{
    public static class CommandBarPopupExtensions
    {
        public static void CreateCommandAndButtonWithIcon(CommandBarPopup commandBar, string name, string buttonText,
            string buttonDescription, string iconName, Type addinActionType, AddinCreatorContext context, int location, ButtonVisuals visuals)
        {
            // An existing command is reused, so reloading does not try to add a duplicate named
            // command; it is looked up under the name AddNamedCommand2 gives it: ProgID.name.
            Command command = Commands2Extensions.TryGetCommand(context.Commands, name, context.AddInInstance.ProgID);
            object[] contextGuids = null;

            if (command == null)
            {
                // A failure to add the command is swallowed, leaving command null.
                try
                {
                    // The command is created supported and enabled, drawn with picture and text,
                    // as a button control.
                    command = context.Commands.AddNamedCommand2(
                        context.AddInInstance, name, buttonText, buttonDescription,
          /*msbIsGlyphOrText*/true, /*lMSODrawResourceID*/ 59, ref contextGuids,
          /*lStatus*/(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
          (int)vsCommandStyle.vsCommandStylePictAndText,
          /*controlType*/vsCommandControlType.vsCommandControlTypeButton
          );
                }
                catch (Exception)
                {
                }

                // A newly created command gets a fresh button here, registered once; the caption
                // search below is only for a command that already existed.
                CreateCommandButton(commandBar, iconName, addinActionType, context, location, visuals, command);
                return;
            }

            // For a command that already existed, a control whose caption equals buttonText is
            // reused and registered; the first match wins, so no second control is added.
            foreach (CommandBarControl control in commandBar.Controls)
            {
                if (control.Caption == buttonText)
                {
                    AddinButtonRegistry.RegisterAddinButton(addinActionType, control as CommandBarButton, command, commandBar, context, iconName, context.ApplicationObject, context.AddInInstance);
                    return;
                }
            }

            // No caption matched, so the existing command gets a new control.
            CreateCommandButton(commandBar, iconName, addinActionType, context, location, visuals, command);
        }

        public static CommandBarButton CreateCommandButton(CommandBarPopup commandBar, string iconFile, Type addinActionType, AddinCreatorContext context, int location, ButtonVisuals visuals, Command command)
        {
            // AddControl places the command's control at position location on the popup's
            // underlying CommandBar.
            CommandBarButton newButton = (CommandBarButton)command.AddControl(commandBar.CommandBar, location);
            // Only StartsNewGroup sets BeginGroup; None leaves it false.
            newButton.BeginGroup = visuals == ButtonVisuals.StartsNewGroup;
            newButton.Visible = true;
            AddinButtonRegistry.RegisterAddinButton(addinActionType, newButton, command, commandBar, context, iconFile, context.ApplicationObject, context.AddInInstance);
            return newButton;
        }

        public static CommandBarControl AddMenu(CommandBarPopup bar, string menuName, int index, AddinCreatorContext context, string icon)
        {
            // Adds a popup control before position index; the last argument, Temporary, is false,
            // so the menu is not created as temporary.
            CommandBarControl newMenu = bar.Controls.Add(vsCommandBarType.msoControlPopup, 1, null, index, false);
            newMenu.ApplyMenuSettings(menuName, context, icon);
            return newMenu;
        }

        public static bool HasButtons(this CommandBarPopup commandBarPopup)
        {
            // Counts controls of any type, not only buttons.
            return commandBarPopup.Controls.Count > 0;
        }
    }
}
