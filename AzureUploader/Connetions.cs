using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace AzureUploader
{
    /// <summary>
    /// The Access file that the desktop app shares. Each call makes and disposes its own
    /// connection, so nothing is opened until a SQL job runs; the ACE 12.0 provider must be
    /// installed and match the process bitness, or Open throws.
    /// </summary>
    static class Connetions
    {
        static readonly string connectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source="
            + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
            + "\\T Box\\Data\\dataaccess.mdb" + ";Persist Security Info=False;";

        public static int ExecuteNonQuery(string sql)
        {
            using (OleDbConnection con = new OleDbConnection(connectionString))
            {
                OleDbCommand command = new OleDbCommand(sql, con);
                con.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static DataTable GetDataTable(string sql)
        {
            DataTable dt = new DataTable();
            using (OleDbConnection con = new OleDbConnection(connectionString))
            {
                OleDbDataAdapter da = new OleDbDataAdapter(sql, con);
                con.Open();
                da.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Appends the first five fields as one comma-joined line, creating the file when it is
        /// missing. Values are not quoted, so callers strip commas from free text.
        /// </summary>
        public static void WriteLog(string path, List<string> list)
        {
            using (StreamWriter sw = File.AppendText(path))
            {
                sw.WriteLine(list[0] + "," + list[1] + "," + list[2] + "," + list[3] + "," + list[4]);
            }
        }
    }
}
