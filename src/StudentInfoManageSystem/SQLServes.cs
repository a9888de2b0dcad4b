/*
 * Builds one MySQL connection string when the class is first used, from the first address DNS
 * returns for a host name. Each helper opens a new connection for its call, adds any parameters
 * and runs the SQL. The scalar and non-query helpers close their connection before returning. The
 * reader helper leaves its connection open for the returned reader to close.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Net;
using System.Data;

namespace StudentInfoManageSystem
{
    public static class SQLServes
    {
        /// <summary>
        /// The initializer runs once, on first use of the class; if the DNS lookup throws, every
        /// later use of any member fails with a TypeInitializationException.
        /// </summary>
        private readonly static string sqlConnectionString = getIP("https://www.db-server.example");//链接数据库

        public static string getIP(string domain)
        {
            // Only the scheme prefix is removed, so anything after the host name would still be
            // passed to DNS.
            domain = domain.Replace("http://", "").Replace("https://","");
            // Only the first resolved address is used; the port 0 given here is ignored, since
            // only the address goes into the string.
            IPEndPoint hostEP = new IPEndPoint((Dns.GetHostEntry(domain)).AddressList[0], 0);
            return "server = " + hostEP.Address.ToString() + "; port=3306;database=dbsample03;user=root;password=YOUR_PASSWORD";
        }

        public static int MyExecuteNonQuery(string sqlCommand, params MySqlParameter[] param)
        {
            using (MySqlConnection sqlcon = new MySqlConnection(sqlConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(sqlCommand, sqlcon))
            {
                // With no extra arguments, params gives an empty array, not null; null comes only
                // from an explicit null argument.
                if (param != null)
                    cmd.Parameters.AddRange(param);
                sqlcon.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static object MyExecuteScalar(string sqlcommand, params MySqlParameter[] param)
        {
            using (MySqlConnection sqlcon = new MySqlConnection(sqlConnectionString))
            {
                MySqlCommand cmd = new MySqlCommand(sqlcommand, sqlcon);
                if (param != null)
                    cmd.Parameters.AddRange(param);
                sqlcon.Open();
                // ExecuteScalar gives the first column of the first row, or null when the query
                // returns no rows.
                return cmd.ExecuteScalar();
            }
        }

        public static MySqlDataReader MyExecuteReader(string sqlCommand, params MySqlParameter[] param)
        {
            MySqlConnection sqlcon = new MySqlConnection(sqlConnectionString);
            MySqlCommand cmd = new MySqlCommand(sqlCommand, sqlcon);
            if (param != null)
                cmd.Parameters.AddRange(param);
            try
            {
                sqlcon.Open();
                // CloseConnection ties the connection's life to the reader, so the caller must
                // dispose the reader; this is why the connection is not in a using block.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If opening or executing fails, no reader exists to close the connection, so it
                // is closed here before the exception is rethrown.
                sqlcon.Close();
                sqlcon.Dispose();
                throw;
            }
        }

        public static DataTable MyExecuteDataTable(string sqlCommand, params MySqlParameter[] param)
        {
            DataTable retDataTable = new DataTable();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sqlCommand, sqlConnectionString))
            {
                if (param != null)
                    adapter.SelectCommand.Parameters.AddRange(param);
                // Fill opens the connection itself and closes it again afterwards.
                adapter.Fill(retDataTable);
            }
            return retDataTable;
        }
    }
}
