using System;
using System.Collections.Generic;

namespace TypeMock.AddIn.Infrastructure.ShellConfigItems
{
    /// <summary>
    /// A node of the placement tree that LocationSettings builds.
    /// </summary>
    public abstract class LocationPointer
    {
        private readonly List<LocationPointer> subitems = new List<LocationPointer>();

        public List<LocationPointer> Subitems
        {
            get { return subitems; }
        }
    }

    /// <summary>
    /// The root of the tree: the command bar under which menus are placed.
    /// </summary>
    public class CommandBarConfigItem : LocationPointer
    {
        public CommandBarConfigItem(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class MenuConfigItem : LocationPointer
    {
        public MenuConfigItem(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
        public string IconName { get; set; }
    }

    /// <summary>
    /// A button of the given add-in button type, placed under a menu.
    /// </summary>
    public class ButtonConfigItem : LocationPointer
    {
        public ButtonConfigItem(Type buttonType, ButtonVisuals visuals)
        {
            ButtonType = buttonType;
            Visuals = visuals;
        }

        public Type ButtonType { get; private set; }
        public ButtonVisuals Visuals { get; private set; }
    }
}
