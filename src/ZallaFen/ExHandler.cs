using System;
using System.Text;

namespace ZallaFen
{
    /// <summary>
    /// Settings for how errors are reported: the name shown as the dialog title and how much detail
    /// the messages carry.
    /// </summary>
    public class ExHandler
    {
        public enum enuMessageLevel
        {
            Info,
            Debug
        }

        public string BaseName { get; set; }

        public string DialogTitle { get; set; }

        public enuMessageLevel ErrorMessagesLevel { get; set; }
    }

    public static class ExHandlerFunctions
    {
        /// <summary>
        /// Info gives the messages only; every other level adds type and stack trace.
        /// </summary>
        public static string ExMessage(Exception ex, ExHandler.enuMessageLevel level)
        {
            return ExMessage(ex, level != ExHandler.enuMessageLevel.Info);
        }

        /// <summary>
        /// The message of the exception and of each inner exception, one per line. With details,
        /// each one is preceded by its type and followed by its stack trace.
        /// </summary>
        public static string ExMessage(Exception ex, bool withDetails)
        {
            StringBuilder sb = new StringBuilder();

            for (Exception current = ex; current != null; current = current.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                if (withDetails == true)
                {
                    sb.Append(current.GetType().FullName + ": ");
                }

                sb.Append(current.Message);

                if (withDetails == true && string.IsNullOrEmpty(current.StackTrace) == false)
                {
                    sb.AppendLine();
                    sb.Append(current.StackTrace);
                }
            }

            return sb.ToString();
        }
    }
}
