using System.IO;
using System.Text;

namespace LorbeLia
{
    /// <summary>
    /// Reads the licence file line by line.
    /// </summary>
    public class LizenzDatei
    {
        /// <summary>
        /// Returns line iLineNumber (1-based) of the file, or "" when the file has no such line.
        /// </summary>
        public string ReadLine(string sFilePath, int iLineNumber)
        {
            string[] lines = File.ReadAllLines(sFilePath, Encoding.GetEncoding(1252));

            if (iLineNumber >= 1 && iLineNumber <= lines.Length)
            {
                return lines[iLineNumber - 1];
            }

            return "";
        }
    }
}
