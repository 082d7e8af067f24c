using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualStudio.CommandBars;
using stdole;

namespace TypeMock.AddIn.Infrastructure.Extensions.DTE
{
    public static class CommandBarButtonExtensions
    {
        /// <summary>
        /// Shows the icon resource of that name from the button type's assembly on the button; a
        /// null button or an empty name does nothing.
        /// </summary>
        public static void SetPicture(this CommandBarButton button, AddinCreatorContext context, string iconName)
        {
            if (button == null || string.IsNullOrEmpty(iconName))
                return;
            using (Stream icon = context.ItemToAdd.ButtonType.Assembly.GetManifestResourceStream(iconName))
            using (Bitmap picture = new Bitmap(icon))
            {
                button.Picture = PictureConverter.ToPicture(picture);
            }
        }

        /// <summary>
        /// AxHost keeps the conversion of an image to a COM picture to its subclasses.
        /// </summary>
        private class PictureConverter : AxHost
        {
            private PictureConverter() : base("52D64AAC-29C1-4EC8-BB3A-336F0D3D77CB")
            {
            }

            internal static StdPicture ToPicture(Image image)
            {
                return (StdPicture)GetIPictureDispFromPicture(image);
            }
        }
    }
}
