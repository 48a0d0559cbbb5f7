using System.IO;
using System.Windows.Forms;

namespace ZallaFen
{
    public static class Routines
    {
        /// <summary>
        /// With addSlash the path ends with a directory separator, without it the trailing one is
        /// removed. An empty path stays empty.
        /// </summary>
        public static string AddSlashToPath(string path, bool addSlash)
        {
            if (string.IsNullOrEmpty(path) == true)
            {
                return "";
            }

            bool hasSlash = path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString());

            if (addSlash == true && hasSlash == false)
            {
                return path + Path.DirectorySeparatorChar;
            }

            if (addSlash == false && hasSlash == true)
            {
                return path.Substring(0, path.Length - 1);
            }

            return path;
        }

        /// <summary>
        /// The file name of the path, e.g. "Tools.bas", or "Tools" without extension.
        /// </summary>
        public static string FileName(string path, bool withExtension)
        {
            if (withExtension == true)
            {
                return Path.GetFileName(path);
            }

            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// The extension without the dot, e.g. "bas"; "" when there is none.
        /// </summary>
        public static string FileExtension(string path)
        {
            return Path.GetExtension(path).TrimStart('.');
        }

        /// <summary>
        /// Asks for an existing file; the chosen path, or "" when cancelled.
        /// </summary>
        public static string FileOpenDialog(string filter)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = filter;
                dlg.CheckFileExists = true;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    return dlg.FileName;
                }
            }

            return "";
        }
    }
}
