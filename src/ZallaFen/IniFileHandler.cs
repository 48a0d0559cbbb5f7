using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZallaFen
{
    /// <summary>
    /// A file of key=value lines in code page 1252. Lines starting with ';' or '[' and lines
    /// without '=' are no values; they are kept in place when the file is written again.
    /// </summary>
    public class IniFileHandler
    {
        /// <summary>
        /// No: errors are swallowed. Global and exWriteRead: errors reach the caller.
        /// </summary>
        public enum enuExHandling
        {
            No,
            Global,
            exWriteRead
        }

        private readonly List<string> _lines = new List<string>();
        private readonly Dictionary<string, int> _keyLines = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private string _filePath = "";

        public string FilePath
        {
            get { return _filePath; }
        }

        private static Encoding FileEncoding
        {
            get { return Encoding.GetEncoding(1252); }
        }

        /// <summary>
        /// Forgets the values held so far and reads the file. The path is kept even when the file
        /// does not exist yet, so a later Write creates it there.
        /// </summary>
        public void Read(string path, enuExHandling handling)
        {
            _filePath = path;
            _lines.Clear();
            _keyLines.Clear();

            try
            {
                if (File.Exists(path) == true)
                {
                    foreach (string line in File.ReadAllLines(path, FileEncoding))
                    {
                        _lines.Add(line);

                        string key = KeyOf(line);
                        if (key != null)
                        {
                            _keyLines[key] = _lines.Count - 1;
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (handling != enuExHandling.No)
                {
                    throw;
                }
            }
        }

        public void Write(enuExHandling handling)
        {
            try
            {
                File.WriteAllLines(_filePath, _lines, FileEncoding);
            }
            catch (Exception)
            {
                if (handling != enuExHandling.No)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The stored text of the key, or defaultValue when the key is not there.
        /// </summary>
        public object GetValue(string key, object defaultValue)
        {
            int index;

            if (_keyLines.TryGetValue(key, out index) == true)
            {
                string line = _lines[index];
                return line.Substring(line.IndexOf('=') + 1).TrimStart();
            }

            return defaultValue;
        }

        /// <summary>
        /// Stores the value's text (bool as "True"/"False"): in the key's line, or in a new line at
        /// the end.
        /// </summary>
        public void SetValue(string key, object value)
        {
            string line = key + "=" + DataHandler.CString(value);
            int index;

            if (_keyLines.TryGetValue(key, out index) == true)
            {
                _lines[index] = line;
            }
            else
            {
                _lines.Add(line);
                _keyLines[key] = _lines.Count - 1;
            }
        }

        private static string KeyOf(string line)
        {
            string trimmed = line.TrimStart();
            int pos = trimmed.IndexOf('=');

            if (trimmed.StartsWith(";") || trimmed.StartsWith("[") || pos <= 0)
            {
                return null;
            }

            return trimmed.Substring(0, pos).Trim();
        }
    }
}
