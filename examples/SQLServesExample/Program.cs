/*
 * Demonstrates the SQLServes helpers on a student table. It makes sure the table exists and
 * inserts two rows through parameters. It then reads the data back three ways: a scalar count, a
 * forward-only reader and a filled DataTable, printing each result.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using StudentInfoManageSystem;

namespace SQLServesExample
{
    internal static class Program
    {
        private static void Main()
        {
            // IF NOT EXISTS keeps rows from earlier runs, so every run adds two more rows and the
            // printed count grows by two each time.
            SQLServes.MyExecuteNonQuery("CREATE TABLE IF NOT EXISTS student (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(50) NOT NULL, age INT NOT NULL)");

            string insert = "INSERT INTO student (name, age) VALUES (@name, @age)";
            SQLServes.MyExecuteNonQuery(insert, new MySqlParameter("@name", "张三"), new MySqlParameter("@age", 18));
            SQLServes.MyExecuteNonQuery(insert, new MySqlParameter("@name", "李四"), new MySqlParameter("@age", 19));

            object count = SQLServes.MyExecuteScalar("SELECT COUNT(*) FROM student");
            Console.WriteLine("学生人数: " + count);

            Console.WriteLine("MyExecuteReader:");
            // The using block disposes the reader after the loop. Columns are read by position, so
            // the GetInt32 and GetString calls must follow the select order id, name, age.
            using (MySqlDataReader reader = SQLServes.MyExecuteReader("SELECT id, name, age FROM student ORDER BY id"))
            {
                while (reader.Read())
                {
                    Console.WriteLine(reader.GetInt32(0) + "\t" + reader.GetString(1) + "\t" + reader.GetInt32(2));
                }
            }

            Console.WriteLine("MyExecuteDataTable:");
            DataTable table = SQLServes.MyExecuteDataTable("SELECT id, name, age FROM student ORDER BY id");
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine(row["id"] + "\t" + row["name"] + "\t" + row["age"]);
            }
        }
    }
}
