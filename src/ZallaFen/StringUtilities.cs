using System;
using System.Collections.Generic;
using System.Linq;

namespace ZallaFen
{
    public static class StringUtilities
    {
        private static readonly string[] _lineBreaks = new string[] { "\r\n", "\n", "\r" };

        /// <summary>
        /// Splits at "\r\n", "\n" and "\r"; empty lines are kept. null gives no lines.
        /// </summary>
        public static string[] SplitInLines(string text)
        {
            if (text == null)
            {
                return new string[0];
            }

            return text.Split(_lineBreaks, StringSplitOptions.None);
        }

        /// <summary>
        /// At most maxLength characters from the start; "" when maxLength is 0 or less.
        /// </summary>
        public static string Truncate(string text, int maxLength)
        {
            if (string.IsNullOrEmpty(text) == true || maxLength <= 0)
            {
                return "";
            }

            if (text.Length <= maxLength)
            {
                return text;
            }

            return text.Substring(0, maxLength);
        }

        /// <summary>
        /// The pieces between the separators (trimmed, non-empty) that occur more than once, each
        /// named once, in the order of their first occurrence.
        /// </summary>
        public static string[] FindRepeatingSentences(string text, string separator)
        {
            if (string.IsNullOrEmpty(text) == true)
            {
                return new string[0];
            }

            return text.Split(new string[] { separator }, StringSplitOptions.None)
                .Select(piece => piece.Trim())
                .Where(piece => piece.Length > 0)
                .GroupBy(piece => piece)
                .Where(group => group.Count() > 1)
                .Select(group => group.Key)
                .ToArray();
        }

        /// <summary>
        /// Replaces every occurrence of each phrase, longer phrases first so that a phrase inside
        /// another one does not break it up.
        /// </summary>
        public static string ReplacePhrases(string text, string[] phrases, string replacement)
        {
            if (string.IsNullOrEmpty(text) == true)
            {
                return text;
            }

            foreach (string phrase in phrases.Where(p => string.IsNullOrEmpty(p) == false).OrderByDescending(p => p.Length))
            {
                text = text.Replace(phrase, replacement);
            }

            return text;
        }

        /// <summary>
        /// Drops the lines that are empty or only white space and joins the rest with
        /// Environment.NewLine; with trimLines the kept lines are also trimmed.
        /// </summary>
        public static string RemoveEmptyLines(string text, bool trimLines)
        {
            List<string> lines = new List<string>();

            foreach (string line in SplitInLines(text))
            {
                if (string.IsNullOrWhiteSpace(line) == false)
                {
                    lines.Add(trimLines == true ? line.Trim() : line);
                }
            }

            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Pads the text on the right with fillChar up to length; longer text stays as it is.
        /// </summary>
        public static string Fill(string text, int length, char fillChar)
        {
            return (text ?? "").PadRight(length, fillChar);
        }
    }
}
