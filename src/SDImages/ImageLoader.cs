using System.Drawing;
using System.Windows.Forms;

namespace SDImages
{
    /// <summary>
    /// The add-in's image lists. They hold no art here: every index yields a blank image of the
    /// list's size.
    /// </summary>
    public static class ImageLoader
    {
        public static ImageList GetImageList16
        {
            get { return CreateImageList(16); }
        }

        public static ImageList GetImageList32
        {
            get { return CreateImageList(32); }
        }

        /// <summary>
        /// The image at index, or a blank (transparent) image of the list's size when the list has
        /// none there.
        /// </summary>
        public static Image GetImageFromList(ImageList list, int index)
        {
            if (index >= 0 && index < list.Images.Count)
            {
                return list.Images[index];
            }

            return new Bitmap(list.ImageSize.Width, list.ImageSize.Height);
        }

        private static ImageList CreateImageList(int size)
        {
            ImageList list = new ImageList();
            list.ColorDepth = ColorDepth.Depth32Bit;
            list.ImageSize = new Size(size, size);
            return list;
        }
    }
}
