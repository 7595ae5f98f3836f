using System;
using System.Data;
using System.Data.SqlClient;

public class SQLServer {
	///<summary>
	///For interacting with SQL server
	///Can get Connection String
	///</summary>

	#region Member Variables
		// Declare connectionString, errorMessage and errorCode.
		private string connectionString = "";
		/// <summary>
		/// Replaced on every OpenConnection, so it only refers to the most recent connection.
		/// </summary>
		private SqlConnection sqlConnection;

		private string errorMessage = "";
		private int errorCode = 0;
		
		private SqlCommand sqlCommand;
	#endregion

	#region Constructor
		/// <summary>
		/// Default constructor - Use default connectionString
		/// </summary>
		public SQLServer()
		{
			// Uses Windows authentication against the local default instance.
			connectionString = @"server=(local);database=RecruitVietnamDb;Integrated Security=SSPI;";
		}

		/// <summary>
		/// Constructor with connectionString
		/// </summary>
		/// <param name="conString">The connection string</param>
		public SQLServer(string conString) {
			// The string is not checked here; a malformed one surfaces when GetProvince opens the
			// connection and lands in ErrorMessage.
			connectionString = conString;		
		}
	#endregion

	#region Public Properties
		/// <summary>
		/// Get and Set connectionString
		/// </summary>
		public string ConnectionString
		{
			get { return this.connectionString; }
			// A new value takes effect from the next OpenConnection, since each call builds a
			// fresh connection.
			set { this.connectionString = value; }
		}

		/// <summary>
		/// Set and get the errorMessage
		/// </summary>
		public string ErrorMessage {
			get { return this.errorMessage; }
			set { this.errorMessage = value; }
		}

		/// <summary>
		/// Set and get the errorCode
		/// </summary>
		public int ErrorCode {
			get { return this.errorCode; }
			set { this.errorCode = value; }
		}
	#endregion

	#region Private Methods
		/// <summary>
		/// Open connection to the database
		/// </summary>
		private void OpenConnection() {
			// Create SQLConnection and open connection to database
			sqlConnection = new SqlConnection();
			sqlConnection.ConnectionString = connectionString;
			sqlConnection.Open();
		}

		///<summary>
		///Close the current connection
		///</summary>
		private void CloseConnection() {
			// Close the sqlConnection.
			if (sqlConnection.State != ConnectionState.Open) {
				sqlConnection.Close();
			}
			// Dispose of the sqlConnection object.
			sqlConnection.Dispose();
		}
		#endregion

		#region Public Methods
			#region SELECT Methods
			/// <summary>
			/// Query on provinces following to a country
			/// </summary>
			/// <param name="countryName">The name of the country</param>
			/// <returns>The query result; on errors, the table filled so far and ErrorMessage is set.</returns>
			public DataTable GetProvince(string countryName) {
				// Reset the error message
				errorMessage = "";
				// Declare a DataTable to hold the results.
				DataTable sqlDataTable = new DataTable();

				try {
					// Open connection to the database.
					OpenConnection();
					// Create a SqlCommand object and connect it to the connection.
					sqlCommand = new SqlCommand();
					// Setup the sqlCommand.
					sqlCommand.CommandText="SPShowProvinces";
					sqlCommand.Connection = sqlConnection;
					sqlCommand.CommandType = CommandType.StoredProcedure;
					// This name must match the stored procedure's parameter exactly, or the call
					// fails with a SqlException.
					sqlCommand.Parameters.AddWithValue("@CountryName", countryName);

					// Create a SqlDataAdapter object and put the results of the query in a DataTable.
					SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
					// The connection is already open, so Fill leaves it open; rows are appended to
					// the table, and a failure midway leaves the rows read so far.
					sqlDataAdapter.Fill(sqlDataTable);
					// Close the data adapter.
					sqlDataAdapter.Dispose();
				} 
				catch (SqlException e) {
					// SQL database error occurred.
					errorCode = e.Number;
					// ErrorCode is only set from a SqlException; other exceptions and successful
					// calls leave the value from an earlier failure, so read it only when
					// ErrorMessage is non-empty.
					errorMessage = e.Message;
				}
				catch (Exception e) {
					// Some other error occurred.
					errorMessage = e.Message;
				}
				finally {
					// Close the database connection.
					CloseConnection();
				}
				// Return the table.
				return sqlDataTable;
			}
		#endregion
	#endregion
}
