/*
 * Inserts one row into the AddInLog table of an SQL Server database on each call, opening and
 * closing its own connection from ConnectionString. The row holds the local time of the call and
 * six texts from the caller.
 */
using System;
using System.Data.SqlClient;

namespace LorbeLia
{
    /// <summary>
    /// Writes the add-in's start information into the log table of an SQL Server database.
    /// </summary>
    public static class AzureDB
    {
        /// <summary>
        /// Set by the add-in from the ini; empty means no log database.
        /// </summary>
        public static string ConnectionString { get; set; } = "";

        /// <summary>
        /// Nothing here catches exceptions, so a failed open or insert reaches the caller. This
        /// includes opening with the empty default ConnectionString.
        /// </summary>
        public static void WriteLogInformation(string sAddInName, string sVersion, string sCompanyName, string sLicenseKey, string sInfo, string sApplicationType)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand(
                    "INSERT INTO AddInLog (LogTime, AddInName, AddInVersion, CompanyName, LicenseKey, Info, ApplicationType) " +
                    "VALUES (@LogTime, @AddInName, @AddInVersion, @CompanyName, @LicenseKey, @Info, @ApplicationType)", connection))
                {
                    // LogTime is the local clock of the machine running the add-in, not UTC.
                    command.Parameters.AddWithValue("@LogTime", DateTime.Now);
                    // A null argument is sent as an empty string, so every text column gets a
                    // value.
                    command.Parameters.AddWithValue("@AddInName", sAddInName ?? "");
                    command.Parameters.AddWithValue("@AddInVersion", sVersion ?? "");
                    command.Parameters.AddWithValue("@CompanyName", sCompanyName ?? "");
                    command.Parameters.AddWithValue("@LicenseKey", sLicenseKey ?? "");
                    command.Parameters.AddWithValue("@Info", sInfo ?? "");
                    command.Parameters.AddWithValue("@ApplicationType", sApplicationType ?? "");
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
