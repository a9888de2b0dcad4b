/*
 * Exercises the SQLServes non-query, scalar, reader and DataTable helpers against a live database.
 * Most tests first call CreateTable with a table name of their own, which rebuilds the table with
 * rows (1, a), (2, b) and (3, c). Each test then runs one helper and checks the value or rows it
 * returns. The failure test queries a table that no test creates.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using StudentInfoManageSystem;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs against the MariaDB that src/StudentInfoManageSystem/setup-db.sh brings up. Each test
    /// rebuilds a table of its own.
    /// </summary>
    public class SQLServesTests
    {
        private static void CreateTable(string table)
        {
            // Dropping the table first means a rerun starts again from exactly three rows.
            SQLServes.MyExecuteNonQuery("DROP TABLE IF EXISTS " + table);
            SQLServes.MyExecuteNonQuery("CREATE TABLE " + table + " (id INT PRIMARY KEY, name VARCHAR(50) NOT NULL)");
            string[] names = { "a", "b", "c" };
            for (int i = 0; i < names.Length; i++)
            {
                // Index i maps to id i + 1, so names a, b and c get ids 1, 2 and 3.
                SQLServes.MyExecuteNonQuery("INSERT INTO " + table + " (id, name) VALUES (@id, @name)",
                    new MySqlParameter("@id", i + 1), new MySqlParameter("@name", names[i]));
            }
        }

        [Fact]
        public void NonQueryInsertsParameterValues()
        {
            CreateTable("sqlserves_nonquery");

            // The apostrophe is passed as a parameter value and must read back unchanged.
            int affected = SQLServes.MyExecuteNonQuery("INSERT INTO sqlserves_nonquery (id, name) VALUES (@id, @name)",
                new MySqlParameter("@id", 4), new MySqlParameter("@name", "O'Brien"));

            Assert.Equal(1, affected);
            Assert.Equal("O'Brien", SQLServes.MyExecuteScalar("SELECT name FROM sqlserves_nonquery WHERE id = @id", new MySqlParameter("@id", 4)));
        }

        [Fact]
        public void ScalarReturnsFirstValueWithNullParameters()
        {
            CreateTable("sqlserves_scalar");

            object count = SQLServes.MyExecuteScalar("SELECT COUNT(*) FROM sqlserves_scalar", null);

            // COUNT(*) comes back boxed as a long, so the expected value must be 3L. A boxed int 3
            // would not compare equal.
            Assert.Equal(3L, count);
        }

        [Fact]
        public void ReaderReturnsRows()
        {
            CreateTable("sqlserves_reader");
            List<string> names = new List<string>();

            using (MySqlDataReader reader = SQLServes.MyExecuteReader("SELECT name FROM sqlserves_reader WHERE id > @id ORDER BY id", new MySqlParameter("@id", 1)))
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(0));
                }
            }

            // The filter id > 1 leaves ids 2 and 3, in that order.
            Assert.Equal(new[] { "b", "c" }, names);
        }

        [Fact]
        public void ReaderThrowsWhenStatementFails()
        {
            // The exception must come from the call itself, before any row is read.
            Assert.Throws<MySqlException>(() => SQLServes.MyExecuteReader("SELECT * FROM sqlserves_no_such_table"));
        }

        [Fact]
        public void DataTableReturnsRows()
        {
            CreateTable("sqlserves_datatable");

            DataTable table = SQLServes.MyExecuteDataTable("SELECT id, name FROM sqlserves_datatable WHERE name <> @name ORDER BY id", new MySqlParameter("@name", "b"));

            // Excluding b leaves a and c, ordered by id.
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("a", table.Rows[0]["name"]);
            Assert.Equal("c", table.Rows[1]["name"]);
        }
    }
}
