using System.Drawing;

namespace SDBase
{
    public static class GraphicsHelper
    {
        /// <summary>
        /// An icon showing the image (at the image's size).
        /// </summary>
        public static Icon GetIconFromImage(Image image)
        {
            using (Bitmap bitmap = new Bitmap(image))
            {
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }
}
