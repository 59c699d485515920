using System.Data.Common;
using System.Configuration;
using System.Data;
using System;

namespace Pririlor.DAL
{
    /// <summary>
    /// A Generic Database Factory
    /// </summary>
    public class DBFactory
    {
        #region private variable
        private DbProviderFactory instance;

        /// <summary>
        /// Both settings are read once per DBFactory object, when it is constructed; a settings
        /// change affects only objects created afterwards.
        /// </summary>
        readonly string ProviderName =
            ConfigurationManager.AppSettings["DbProviderName"];
        readonly string ConnectionString =
            ConfigurationManager.AppSettings["DbConnectionString"];
        #endregion

        #region constructor
        public DBFactory()
        {
            // GetFactory throws if DbProviderName is missing or names a provider that is not
            // registered, so a bad setting fails here rather than at the first query.
            instance = DbProviderFactories.GetFactory(ProviderName);
        }
        #endregion

        #region property
        public static DbProviderFactory Instance
        {
            get
            {
                // Each read looks up the provider again and does not touch any DBFactory object's
                // own factory or connection text.
                return DbProviderFactories.GetFactory(ConfigurationManager.AppSettings["DbProviderName"]);
            }
        }
        #endregion

        #region private method

        /// <summary>
        /// Creataes the connection.
        /// </summary>
        /// <returns></returns>
        private DbConnection CreateConnection()
        {
            DbConnection connection = instance.CreateConnection();
            // The connection text is only assigned here; a missing or malformed setting surfaces
            // when the connection is opened.
            connection.ConnectionString = ConnectionString;
            return connection;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Executes the dataset.
        /// </summary>
        /// <param name="cmdText">The SQL query / stored procedure.</param>
        /// <param name="paramCollection">The param collection.</param>
        /// <returns></returns>
        public DataSet ExecuteDataSet(string cmdText, DbParameter[] paramCollection)
        {
            // The data set is created inside the using block, so an exception while opening or
            // filling leaves nothing to return.
            DataSet dataSet = null;
            using (DbConnection connection = CreateConnection())
            {
                //Open a connection
                connection.Open();

                //Prepare the command using the CommandText
                DbCommand command = instance.CreateCommand();
                // The command type stays at its default of plain text, so a stored procedure name
                // must be written as a call the provider accepts as text.
                command.CommandText = cmdText;
                command.Connection = connection;

                //Attach the parameters to the command object
                if (paramCollection != null)
                    foreach (DbParameter param in paramCollection)
                        command.Parameters.Add(param);

                // Fill would open and close the connection itself, but here it is already open, so
                // it stays open until the using block ends.
                DbDataAdapter dataAdapter = instance.CreateDataAdapter();
                dataAdapter.SelectCommand = command;

                //Execute the query and fill the dataset
                dataSet = new DataSet();
                dataAdapter.Fill(dataSet);

                //Close Connection
                connection.Close();
            }

            return dataSet;
        }

        /// <summary>
        /// Executes the non query.
        /// </summary>
        /// <param name="cmdText">The CMD text.</param>
        /// <param name="paramCollection">The param collection.</param>
        /// <returns></returns>
        public int ExecuteNonQuery(string cmdText, DbParameter[] paramCollection)
        {
            // Open or execution failures throw, so -1 is returned only if the provider itself
            // reports -1, as many do for statements that change no rows.
            int retVal = -1;
            using (DbConnection connection = CreateConnection())
            {
                //Open a connection
                connection.Open();

                //Prepare the command using the CommandText
                DbCommand command = instance.CreateCommand();
                command.CommandText = cmdText;
                command.Connection = connection;

                //Attach the parameters to the command object
                if (paramCollection != null)
                    foreach (DbParameter param in paramCollection)
                        command.Parameters.Add(param);

                //Execute the query
                retVal = command.ExecuteNonQuery();

                //Close Connection
                connection.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Executes the scalar.
        /// </summary>
        /// <param name="cmdText">The CMD text.</param>
        /// <param name="paramCollection">The param collection.</param>
        /// <returns></returns>
        public object ExecuteScalar(string cmdText, DbParameter[] paramCollection)
        {
            // This default is always overwritten, so callers get null, not DBNull, when the query
            // returns no rows.
            object retVal = DBNull.Value;
            using (DbConnection connection = CreateConnection())
            {
                //Open a connection
                connection.Open();

                //Prepare the command using the CommandText
                DbCommand command = instance.CreateCommand();
                command.CommandText = cmdText;
                command.Connection = connection;

                //Attach the parameters to the command object
                if (paramCollection != null)
                    foreach (DbParameter param in paramCollection)
                        command.Parameters.Add(param);

                //Execute the query
                retVal = command.ExecuteScalar();

                //Close Connection
                connection.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Executes the reader.
        /// </summary>
        /// <param name="cmdText">The SQL query / stored procedure.</param>
        /// <param name="paramCollection">The param collection.</param>
        /// <returns></returns>
        public DbDataReader ExecuteReader(string cmdText, DbParameter[] paramCollection)
        {
            DbDataReader retVal = null;

            // The connection is deliberately not wrapped in a using block, because the returned
            // reader still needs it open; the caller must close or dispose the reader, which
            // closes this connection.
            DbConnection connection = CreateConnection();

            //Open a connection
            connection.Open();

            try
            {
                //Prepare the command using the query
                DbCommand command = instance.CreateCommand();
                command.CommandText = cmdText;
                command.Connection = connection;

                //Attach the parameters to the command object
                if (paramCollection != null)
                    foreach (DbParameter param in paramCollection)
                        command.Parameters.Add(param);

                //Execute the query. CommandBehavior.CloseConnection closes the
                //underlying connection when the caller closes the reader.
                retVal = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // No reader holds the connection, so it is closed here
                connection.Dispose();
                throw;
            }

            return retVal;
        }
        #endregion
    }
}
