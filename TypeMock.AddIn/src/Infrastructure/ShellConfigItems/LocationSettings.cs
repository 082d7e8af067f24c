using System;

namespace TypeMock.AddIn.Infrastructure.ShellConfigItems
{
    /// <summary>
    /// Fluent builder for a placement tree: one command bar at the root, menus nested under it,
    /// buttons under the innermost menu.
    /// </summary>
    public class LocationSettings
    {
        private LocationPointer currentItem;
        private LocationPointer rootItem;

        /// <summary>
        /// sets the command bar under which items are placed
        /// </summary>
        /// <param name="commandbarName">the name of the command bar</param>
        /// <returns>location settings for placing menus under the specified command bar</returns>
        public LocationSettings UnderCommandBar(string commandbarName)
        {
            // The command bar can be set only once per instance, since it becomes the root of the
            // tree.
            if (currentItem != null)
                throw new Exception("Command bar already set eariler");
            // add item under command bar
            CommandBarConfigItem commandBar = new CommandBarConfigItem(commandbarName);
            rootItem = commandBar;
            currentItem = commandBar;
            return this;
        }

        /// <summary>
        /// adds a menu under the current item
        /// </summary>
        /// <returns>location settings for placing buttons under the menu</returns>
        public LocationSettings UnderMenu(string menuName, int index)
        {
            return this.UnderMenu(menuName, "", index);
        }


        public LocationSettings AndUnderMenu(string menuName)
        {
            if (currentItem == null)
                throw new Exception("Command bar not initialized yet");
            // Resets to the root so the new menu is a sibling of earlier top-level menus rather
            // than nested under the last one.
            currentItem = this.RootItem;
            return UnderMenu(menuName, 0);
        }

        public LocationSettings PlaceButton<T>()
        {
            return PlaceButton<T>(ButtonVisuals.None);
        }

        public LocationSettings PlaceButton<T>(ButtonVisuals visuals)
        {
            // Buttons go only under a menu, so UnderMenu must come before this.
            if (currentItem == null || !(currentItem is MenuConfigItem))
                throw new Exception("menu not initialized yet");
            ButtonConfigItem button = new ButtonConfigItem(typeof(T), visuals);
            currentItem.Subitems.Add(button);
            return this;
        }

        public LocationPointer RootItem
        {
            get { return this.rootItem; }
        }


        /// <summary>
        /// Each call nests one level deeper, because the new menu becomes the current item for
        /// later calls.
        /// </summary>
        public LocationSettings UnderMenu(string menuName, string iconNameIfMenuWillBeCreated, int index)
        {
            MenuConfigItem menu = new MenuConfigItem(menuName, index);
            menu.IconName = iconNameIfMenuWillBeCreated;
            if (currentItem == null)
                throw new Exception("Command bar not initialized yet");
            currentItem.Subitems.Add(menu);
            currentItem = menu;
            return this;
        }



    }
}
