using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Pririlor.DAL.Example
{
    /// <summary>
    /// Uses DBFactory as its caller does: adds each argument as an item, then lists the items
    /// through ExecuteScalar, ExecuteReader and ExecuteDataSet.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // .NET lists no provider until its caller registers one
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            DBFactory db = new DBFactory();

            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS example_items (id serial PRIMARY KEY, name text NOT NULL)", null);

            foreach (string arg in args)
            {
                DbParameter name = DBFactory.Instance.CreateParameter();
                name.ParameterName = "name";
                name.Value = arg;
                int rows = db.ExecuteNonQuery("INSERT INTO example_items (name) VALUES (@name)", new[] { name });
                Console.WriteLine("added " + arg + ": " + rows + " row(s) affected");
            }

            Console.WriteLine("items: " + db.ExecuteScalar("SELECT count(*) FROM example_items", null));

            // Closing the reader closes its connection
            using (DbDataReader reader = db.ExecuteReader("SELECT id, name FROM example_items ORDER BY id", null))
            {
                while (reader.Read())
                    Console.WriteLine("reader: " + reader.GetInt32(0) + " " + reader.GetString(1));
            }

            DataSet dataSet = db.ExecuteDataSet("SELECT id, name FROM example_items ORDER BY id", null);
            foreach (DataRow row in dataSet.Tables[0].Rows)
                Console.WriteLine("data set: " + row["id"] + " " + row["name"]);
        }
    }
}
