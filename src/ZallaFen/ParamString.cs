using System.Collections.Generic;

namespace ZallaFen
{
    /// <summary>
    /// Named values in one string: "Key=Value|Key=Value". A value runs up to the next '|' (so it
    /// cannot hold one); the first '=' of each part ends the key.
    /// </summary>
    public class ParamString
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ParamString(string text)
        {
            foreach (string part in (text ?? "").Split('|'))
            {
                int pos = part.IndexOf('=');

                if (pos > 0)
                {
                    _values[part.Substring(0, pos)] = part.Substring(pos + 1);
                }
            }
        }

        /// <summary>
        /// The value of the key, or "" when it is not there.
        /// </summary>
        public object GetValue(string key)
        {
            string value;

            if (_values.TryGetValue(key, out value) == true)
            {
                return value;
            }

            return "";
        }
    }
}
