/*
 * Runs SQL against a local Access database through one OleDbConnection held per instance, opening
 * it just before each command and closing it in a finally block once the command, scalar or table
 * fill finishes. Callers get an affected-row count, a single value as int or string, or a filled
 * DataTable. None of these calls can be nested on the same instance, because opening an already
 * open connection throws.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Data.OleDb;

namespace GarnoDor
{
    /// <summary>
    /// Wraps one shared OleDb connection to the Access file; every call opens and closes it around
    /// a single command, and closes it when the command throws too.
    /// </summary>
    class Connetions
    {
        /// <summary>
        /// The database path is built from the roaming application data folder, so each Windows
        /// user gets a separate database file.
        /// </summary>
        private OleDbConnection con= new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" 
            + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) 
            + "\\T Box\\Data\\dataaccess.mdb"+";Persist Security Info=False;");

        public void Close()
        {
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
        }

        public int ExecuteNonQuery(string sql)
        {
            OleDbCommand command = new OleDbCommand(sql, con);
            // Open sits before the try, so a failed open skips the finally; the connection was
            // never opened in that case.
            con.Open();
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                con.Close();
            }
        }

        public int ExecuteNonQuery(string sql, params OleDbParameter[] parameters)
        {
            OleDbCommand command = new OleDbCommand(sql, con);
            command.Parameters.AddRange(parameters);
            con.Open();
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                con.Close();
            }
        }

        public int ExecuteScalarInt(string sql)
        {
            OleDbCommand command = new OleDbCommand(sql, con);
            con.Open();
            try
            {
                // The cast unboxes, so the scalar must be a boxed Int32; a null result throws
                // NullReferenceException and another numeric type throws InvalidCastException.
                return (int)command.ExecuteScalar();
            }
            finally
            {
                con.Close();
            }
        }

        public DataTable GetDataTable(string sql)
        {
            DataTable dt = new DataTable();
            OleDbDataAdapter da = new OleDbDataAdapter(sql, con);
            con.Open();
            try
            {
                da.Fill(dt);
            }
            finally
            {
                con.Close();
            }
            return dt;
        }

        public string ExecuteScalarString(string sql)
        {
            OleDbCommand command = new OleDbCommand(sql, con);
            con.Open();
            try
            {
                // Convert.ToString turns a null or DBNull result into an empty string rather than
                // throwing.
                return Convert.ToString(command.ExecuteScalar());
            }
            finally
            {
                con.Close();
            }
        }
    }
}
