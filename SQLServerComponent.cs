/*
 * Fetches the provinces of a named country from SQL Server through a stored procedure and returns
 * the rows as a DataTable. Errors are stored in ErrorMessage and, for SQL errors, ErrorCode rather
 * than thrown, so callers should check them after each call.
 */
using System;
using System.Data.SqlClient;
using System.Data;

public class SQLServerComponent
{
	private string connectionString = "";
	private string errorMessage = "";
	private int errorCode = 0;
	SqlConnection sqlConnection = null;
	SqlCommand sqlCommand = null;

	public SQLServerComponent()
	{
		connectionString = "server=(local);database=RecruitVietnamDb;Integrated Security=SSPI;";
	}

	public SQLServerComponent(string conString)
	{
		connectionString = conString;
	}

	public DataTable GetProvinces(string countryName)
	{
		// Cleared first so a message from an earlier call is not read as this call's failure; on
		// failure the table is returned empty.
		errorMessage = "";
		DataTable dt = new DataTable();
		try
		{
			OpenConnection();
			sqlCommand = new SqlCommand();
			sqlCommand.CommandText = "SPShowProvinces";
			sqlCommand.Connection = sqlConnection;
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// The country name is sent as a parameter rather than joined into the command text.
			sqlCommand.Parameters.AddWithValue("@CountryName", countryName);
			SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
			da.Fill(dt);
			da.Dispose();
		}
		catch (SqlException sqlexc)
		{
			errorCode = sqlexc.Number;
			errorMessage = sqlexc.Message;
		}
		catch (Exception exc)
		{
			// Non-SQL errors leave errorCode unchanged.
			errorMessage = exc.Message;
		}
		finally
		{
			CloseConnection();
		}
		return dt;
 	}

	#region Private Methods
	/// <summary>
	/// A new connection is made on each call, and the finally block in GetProvinces disposes it.
	/// </summary>
	private void OpenConnection()
	{
		sqlConnection = new SqlConnection();
		sqlConnection.ConnectionString = connectionString;
		sqlConnection.Open();
	}

	private void CloseConnection()
	{
		if(sqlConnection.State != ConnectionState.Open)
		{
			sqlConnection.Close();
		}
		sqlConnection.Dispose();
	}
	#endregion

	#region Public Properties
	public string ConnectionString
	{
		get
		{
			return connectionString;
		}
		set
		{
			connectionString = value;
		}
	}

	public string ErrorMessage
	{
		get
		{
			return errorMessage;
		}
		set
		{
			errorMessage = value;
		}

	}

	public int ErrorCode
	{
		get
		{
			return errorCode;
		}
		set
		{
			errorCode = value;
		}
	}
	#endregion
}
