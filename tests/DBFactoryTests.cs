/*
 * Runs DBFactory against a local PostgreSQL database, with every test starting from an empty
 * dal_items table. The constructor registers the Npgsql provider, writes both appSettings values
 * and recreates the table, in that order, because the DBFactory it builds needs those settings.
 * The helpers build parameters through DBFactory.Instance and insert apple, then pear. Tests that
 * change a setting mid-test are undone by the next constructor, which writes both values again.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Npgsql;
using Xunit;

namespace Pririlor.DAL.Tests
{
    /// <summary>
    /// Runs DBFactory against the local PostgreSQL as its caller does. The settings are
    /// process-wide, so all tests stay in this one class, which xunit runs one at a time.
    /// </summary>
    public class DBFactoryTests
    {
        /// <summary>
        /// The reader test adds pool limits to this text, and each constructor restores it.
        /// </summary>
        const string ConnectionText = "Host=localhost;Username=postgres;Password=postgres;Database=postgres";

        public DBFactoryTests()
        {
            // .NET lists no provider until its caller registers one
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            // Rewritten for each test so that an unknown provider or bad text set by an earlier
            // test does not carry over.
            SetSetting("DbProviderName", "Npgsql");
            SetSetting("DbConnectionString", ConnectionText);
            // Dropping and creating the table gives each test no rows and serial ids that begin at
            // 1.
            new DBFactory().ExecuteNonQuery(
                "DROP TABLE IF EXISTS dal_items; CREATE TABLE dal_items (id serial PRIMARY KEY, name text NOT NULL)", null);
        }

        /// <summary>
        /// Sets an appSettings value the way the test host's ConfigurationManager reads it.
        /// </summary>
        static void SetSetting(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing the key first leaves it holding only the new value.
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save();
            // The next AppSettings read then reloads the saved file instead of the cached section.
            ConfigurationManager.RefreshSection("appSettings");
        }

        static DbParameter Parameter(string name, object value)
        {
            // Making parameters through Instance, which the test at 171 shows is
            // NpgsqlFactory.Instance, keeps them matched to the provider the commands run on.
            DbParameter parameter = DBFactory.Instance.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            return parameter;
        }

        static int InsertTwo(DBFactory db)
        {
            // One statement inserts both rows, so the affected count is 2.
            return db.ExecuteNonQuery("INSERT INTO dal_items (name) VALUES (@a), (@b)",
                new[] { Parameter("a", "apple"), Parameter("b", "pear") });
        }

        [Fact]
        public void ExecuteNonQuery_InsertsRowsWithParameters()
        {
            DBFactory db = new DBFactory();
            Assert.Equal(2, InsertTwo(db));
            // PostgreSQL count(*) is bigint, so the scalar is a long, hence 1L.
            Assert.Equal(1L, db.ExecuteScalar("SELECT count(*) FROM dal_items WHERE name = 'pear'", null));
        }

        [Fact]
        public void ExecuteScalar_ReturnsValueOrNullWhenNoRow()
        {
            DBFactory db = new DBFactory();
            InsertTwo(db);
            Assert.Equal(2L, db.ExecuteScalar("SELECT count(*) FROM dal_items", null));
            // No row has id -1, and ExecuteScalar is expected to return null rather than a value.
            Assert.Null(db.ExecuteScalar("SELECT name FROM dal_items WHERE id = @id", new[] { Parameter("id", -1) }));
        }

        [Fact]
        public void ExecuteDataSet_HoldsOneTableWithTheRows()
        {
            DBFactory db = new DBFactory();
            InsertTwo(db);
            DataSet dataSet = db.ExecuteDataSet("SELECT name FROM dal_items ORDER BY id", null);
            Assert.Single(dataSet.Tables);
            DataTable table = dataSet.Tables[0];
            // Ordering by the serial id puts apple, inserted first, in row 0.
            Assert.Equal(new object[] { "apple", "pear" }, new[] { table.Rows[0]["name"], table.Rows[1]["name"] });
        }

        [Fact]
        public void ExecuteReader_ReadsRowsAndClosingGivesConnectionBack()
        {
            // One pooled connection: the next call gets it only if closing the reader gave it back
            SetSetting("DbConnectionString", ConnectionText + ";Maximum Pool Size=1;Timeout=3");
            DBFactory db = new DBFactory();
            InsertTwo(db);
            using (DbDataReader reader = db.ExecuteReader("SELECT name FROM dal_items ORDER BY id", null))
            {
                Assert.True(reader.Read());
                Assert.Equal("apple", reader.GetString(0));
                Assert.True(reader.Read());
                Assert.Equal("pear", reader.GetString(0));
                Assert.False(reader.Read());
            }
            // A call that fails must give its connection back too: here a parameter already used
            DbParameter[] used = { Parameter("name", "apple") };
            // This call attaches the parameters to a command.
            db.ExecuteScalar("SELECT count(*) FROM dal_items WHERE name = @name", used);
            // Reusing an attached parameter makes this call fail before it returns a reader.
            Assert.Throws<InvalidOperationException>(() => db.ExecuteReader("SELECT @name", used));
            // With one pooled connection and a 3-second timeout, this count only succeeds if the
            // failed call released its connection.
            Assert.Equal(2L, db.ExecuteScalar("SELECT count(*) FROM dal_items", null));
        }

        [Fact]
        public void Settings_UnknownProviderFailsInConstructor()
        {
            SetSetting("DbProviderName", "NoSuchProvider");
            // DbProviderFactories knows no provider by this name, and construction is expected to
            // fail.
            Assert.Throws<ArgumentException>(() => new DBFactory());
        }

        [Fact]
        public void Settings_ConnectionTextIsReadAtConstructionAndUsedWhenACallOpensIt()
        {
            DBFactory before = new DBFactory();
            SetSetting("DbConnectionString", "NoSuchKeyword=1");
            DBFactory after = new DBFactory();
            Assert.Equal(0L, before.ExecuteScalar("SELECT count(*) FROM dal_items", null));
            // Constructing after did not throw; the bad keyword only fails once a call opens the
            // connection.
            Assert.Throws<ArgumentException>(() => after.ExecuteScalar("SELECT 1", null));
        }

        [Fact]
        public void Instance_FollowsAChangedProviderName()
        {
            Assert.Same(NpgsqlFactory.Instance, DBFactory.Instance);
            SetSetting("DbProviderName", "NoSuchProvider");
            // Instance reads the provider name on each access, so the new name fails here.
            Assert.Throws<ArgumentException>(() => DBFactory.Instance);
        }

        [Fact]
        public void SqlErrorReachesTheCaller()
        {
            // ThrowsAny accepts subclasses, such as the provider's own exception for a missing
            // table.
            Assert.ThrowsAny<DbException>(() => new DBFactory().ExecuteNonQuery("SELECT * FROM no_such_table", null));
        }
    }
}
