/*
 * Tests the add-in's menu and command plumbing against an in-process Ide object. Tests build a
 * LocationSettings tree, place buttons under the Tools popup through CommandBarPopupExtensions,
 * and add named commands that are registered with AddinButtonRegistry. They then check lookup by
 * "<ProgID>.<name>", reuse of an existing control, shortcut parsing and disconnect cleanup.
 * AddinButtonRegistry is static, so its contents are shared between the tests.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TypeMock.AddIn.Common;
using TypeMock.AddIn.Infrastructure;
using TypeMock.AddIn.Infrastructure.Extensions.DTE;
using TypeMock.AddIn.Infrastructure.ShellConfigItems;
using VisualStudio.StandIn;

namespace AddInTests
{
    [TestClass]
    public class AddInTests
    {
        public class FirstButton : AddinButtonBase
        {
            /// <summary>
            /// Static, so SecondButton, which inherits it, shares the same counter; the test that
            /// checks it resets it first.
            /// </summary>
            public static int Connections;
            public override void OnConnect() { Connections++; }
            public override void Execute() { }
        }

        public class SecondButton : FirstButton { }

        class Handler : CommandHandler
        {
            public override void Execute() { }
        }

        readonly Ide ide = new Ide();

        CommandBarPopup Tools
        {
            // The Tools popup of the menu bar, where every Place call puts its menu.
            get { return (CommandBarPopup)((CommandBars)ide.Dte.CommandBars)["MenuBar"].Controls["Tools"]; }
        }

        AddinCreatorContext Context(EnvDTE.AddIn addIn, Type buttonType)
        {
            return new AddinCreatorContext { ApplicationObject = ide.Dte, AddInInstance = addIn, Commands = (Commands2)ide.Dte.Commands, ItemToAdd = new ButtonConfigItem(buttonType, ButtonVisuals.None) };
        }

        CommandBarPopup Place(EnvDTE.AddIn addIn, string menuName, Type buttonType)
        {
            var context = Context(addIn, buttonType);
            // The menu goes at position 1 under Tools.
            var menu = (CommandBarPopup)CommandBarPopupExtensions.AddMenu(Tools, menuName, 1, context, "");
            // The command name is the button type's name and the caption is that name plus "
            // text", which the tests look up afterwards.
            CommandBarPopupExtensions.CreateCommandAndButtonWithIcon(menu, buttonType.Name, buttonType.Name + " text", "", null, buttonType, context, 1, ButtonVisuals.None);
            return menu;
        }

        Command AddCommand(EnvDTE.AddIn addIn, string name, params object[] bindings)
        {
            object[] contextGuids = null;
            Command command = ((Commands2)ide.Dte.Commands).AddNamedCommand2(addIn, name, name, "", true, 59, ref contextGuids, 3, 3, vsCommandControlType.vsCommandControlTypeButton);
            // Bindings are set before registration so GetCommandShortcut can read them from the
            // command.
            command.Bindings = bindings;
            AddinButtonRegistry.RegisterCommand(command, new Handler { CommandName = name, AddInInstance = addIn });
            return command;
        }

        [TestMethod]
        public void LocationSettings_BuildsTheNestedTreeAndRefusesMisuse()
        {
            var settings = new LocationSettings().UnderCommandBar("Tools").UnderMenu("A", 1).UnderMenu("B", 2).PlaceButton<FirstButton>()
                .AndUnderMenu("C").PlaceButton<SecondButton>(ButtonVisuals.StartsNewGroup);

            var root = (CommandBarConfigItem)settings.RootItem;
            Assert.AreEqual("Tools", root.Name);
            Assert.AreEqual(2, root.Subitems.Count);
            // Menu B sits inside menu A, the first subitem of the root.
            var b = (MenuConfigItem)root.Subitems[0].Subitems[0];
            Assert.AreEqual("B", b.Name);
            Assert.AreEqual(typeof(FirstButton), ((ButtonConfigItem)b.Subitems[0]).ButtonType);
            // AndUnderMenu starts a sibling of the top menu directly under the command bar, so C
            // is the root's second subitem.
            var c = (MenuConfigItem)root.Subitems[1];
            Assert.AreEqual(ButtonVisuals.StartsNewGroup, ((ButtonConfigItem)c.Subitems[0]).Visuals);

            // ThrowsException needs the exact type Exception, so each misuse must throw that type,
            // not a subclass.
            Assert.ThrowsException<Exception>(() => new LocationSettings().UnderCommandBar("x").UnderCommandBar("y"));
            Assert.ThrowsException<Exception>(() => new LocationSettings().UnderMenu("m", 1));
            Assert.ThrowsException<Exception>(() => new LocationSettings().AndUnderMenu("m"));
            // A button placed straight under a command bar, with no menu between, is refused.
            Assert.ThrowsException<Exception>(() => new LocationSettings().UnderCommandBar("x").PlaceButton<FirstButton>());
        }

        [TestMethod]
        public void PlacedButton_IsRegisteredConnectedAndFoundByCommandName()
        {
            FirstButton.Connections = 0;
            var menu = Place(ide.LoadAddIn("Typemock.Addin2005.Connect"), "Typemock", typeof(FirstButton));

            // Registered actions are found by the add-in's ProgID, a dot and the command name.
            var button = (FirstButton)AddinButtonRegistry.GetActionByName("Typemock.Addin2005.Connect.FirstButton");

            // Placing the button connected it exactly once.
            Assert.AreEqual(1, FirstButton.Connections);
            Assert.AreEqual("FirstButton text", button.RelatedButton.Caption);
            Assert.AreSame(menu, button.ParentCommandBar);
            CollectionAssert.AreEqual(new[] { "FirstButton text" }, ide.Captions(menu.CommandBar));
        }

        [TestMethod]
        public void SecondPlacementWithTheSameCaption_ReusesTheControl()
        {
            var addIn = ide.LoadAddIn("Typemock.Addin2005.Connect");
            var menu = Place(addIn, "Typemock", typeof(FirstButton));
            var first = (FirstButton)AddinButtonRegistry.GetActionByName("Typemock.Addin2005.Connect.FirstButton");

            // The same caption is placed again on the same menu; the control count staying at 1
            // shows the existing control is reused.
            CommandBarPopupExtensions.CreateCommandAndButtonWithIcon(menu, "FirstButton", "FirstButton text", "", null, typeof(FirstButton), Context(addIn, typeof(FirstButton)), 1, ButtonVisuals.None);

            Assert.AreEqual(1, menu.Controls.Count);
            var second = (FirstButton)AddinButtonRegistry.GetActionByName("Typemock.Addin2005.Connect.FirstButton");
            Assert.AreSame(first.RelatedButton, second.RelatedButton);

            // An add-in under another ProgID finds its own existing command too.
            var other = ide.LoadAddIn("Other.Connect");
            var otherMenu = Place(other, "Other", typeof(SecondButton));
            CommandBarPopupExtensions.CreateCommandAndButtonWithIcon(otherMenu, "SecondButton", "SecondButton text", "", null, typeof(SecondButton), Context(other, typeof(SecondButton)), 1, ButtonVisuals.None);
            Assert.AreEqual(1, otherMenu.Controls.Count);
        }

        [TestMethod]
        public void GetCommandShortcut_ReturnsTheKeysAfterTheLastScopeOrNull()
        {
            var addIn = ide.LoadAddIn("Shortcuts.Connect");
            AddCommand(addIn, "Bound", "Text Editor::Global::Ctrl+Shift+T");
            AddCommand(addIn, "Unbound");

            // Only the keys after the last "::" scope separator come back.
            Assert.AreEqual("Ctrl+Shift+T", AddinButtonRegistry.GetCommandShortcut("Bound"));
            // A command with no bindings gives null rather than an empty string.
            Assert.IsNull(AddinButtonRegistry.GetCommandShortcut("Unbound"));
        }

        [TestMethod]
        public void OnDisconnection_DeletesOnlyThisAddInsButtonsCommandsAndEmptiedPopups()
        {
            var mine = ide.LoadAddIn("Typemock.Addin2005.Connect");
            var other = ide.LoadAddIn("Other.Connect");
            Place(mine, "Mine", typeof(FirstButton));
            Place(other, "Other", typeof(SecondButton));
            AddCommand(mine, "MyCommand");
            Command otherCommand = AddCommand(other, "OtherCommand");

            // Only the add-in passed here is torn down; the other one's menu and commands must
            // survive.
            AddinButtonRegistry.OnDisconnection(mine);

            // Menu "Mine" is removed because disconnecting emptied it.
            CollectionAssert.AreEqual(new[] { "Other" }, ide.Captions(Tools.CommandBar));
            // Two commands remain: the other add-in's named command and the command behind its
            // placed button.
            Assert.AreEqual(2, ide.Dte.Commands.Count);
            Assert.AreSame(otherCommand, ide.Dte.Commands.Item("Other.Connect.OtherCommand", -1));
            Assert.IsNotNull(ide.Dte.Commands.Item("Other.Connect.SecondButton", -1));
        }
    }
}
