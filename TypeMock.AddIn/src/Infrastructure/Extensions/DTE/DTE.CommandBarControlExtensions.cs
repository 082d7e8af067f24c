/*
 * Configures a menu control: when an icon name is given it sets the picture, then it sets the
 * caption and makes the control visible.
 */
using Microsoft.VisualStudio.CommandBars;
using TypeMock.AddIn.Common;

namespace TypeMock.AddIn.Infrastructure.Extensions.DTE
{
    public static class CommandBarControlExtensions
    {
        public static void ApplyMenuSettings(this CommandBarControl menu, string menuName, AddinCreatorContext context, string iconName)
        {
            if (!string.IsNullOrEmpty(iconName))
                (menu as CommandBarButton).SetPicture(context, iconName);
            menu.Caption = menuName;
            menu.Visible = true;
        }

    }
}
