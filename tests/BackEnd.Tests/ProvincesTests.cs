using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Runs SQLServer and SQLServerComponent against the SQL Server stand-in, started with data written here.
/// </summary>
public class ProvincesTests
{
	#region Member Variables
		private static readonly string server = StartServer(Path.GetTempFileName(), "Vietnam,Hà Nội", "Laos,Viêng Chăn", "Vietnam,Đà Nẵng");

		public static TheoryData<Type> Classes = new TheoryData<Type> { typeof(SQLServer), typeof(SQLServerComponent) };
	#endregion

	#region Tests
		[Theory]
		[MemberData(nameof(Classes))]
		public void ACountrysProvincesComeBackAllAndOnly(Type type)
		{
			dynamic sqlServer = Activator.CreateInstance(type, server + "RecruitVietnamDb");
			Assert.Equal(new[] { "Hà Nội", "Đà Nẵng" }, (string[])Provinces(sqlServer, "Vietnam"));
			Assert.Equal("", sqlServer.ErrorMessage);
		}

		[Theory]
		[MemberData(nameof(Classes))]
		public void FailuresSetTheErrorWithoutThrowingUntilTheConnectionStringIsMended(Type type)
		{
			dynamic sqlServer = Activator.CreateInstance(type, server + "OtherDb");
			Assert.Empty(Provinces(sqlServer, "Vietnam"));
			Assert.Contains("OtherDb", sqlServer.ErrorMessage);
			Assert.Equal(4060, sqlServer.ErrorCode);

			// A malformed connection string is no SqlException: ErrorCode stays.
			sqlServer.ConnectionString = "Server";
			Assert.Empty(Provinces(sqlServer, "Vietnam"));
			Assert.NotEqual("", sqlServer.ErrorMessage);
			Assert.Equal(4060, sqlServer.ErrorCode);

			sqlServer.ConnectionString = server + "RecruitVietnamDb";
			Assert.Equal(new[] { "Viêng Chăn" }, (string[])Provinces(sqlServer, "Laos"));
			Assert.Equal("", sqlServer.ErrorMessage);
			Assert.Equal(4060, sqlServer.ErrorCode);

			// A failure during the fill releases the connection, so a pool of one serves the next call.
			string dataFile = Path.GetTempFileName();
			File.Delete(dataFile);
			sqlServer.ConnectionString = StartServer(dataFile) + "RecruitVietnamDb;Max Pool Size=1";
			Assert.Empty(Provinces(sqlServer, "Laos"));
			Assert.Equal(208, sqlServer.ErrorCode);
			File.WriteAllLines(dataFile, new[] { "Laos,Viêng Chăn" });
			Assert.Equal(new[] { "Viêng Chăn" }, (string[])Provinces(sqlServer, "Laos"));
		}
	#endregion

	#region Private Methods
		private static string StartServer(string dataFile, params string[] lines)
		{
			if (lines.Length > 0) {
				File.WriteAllLines(dataFile, lines);
			}
			return "Server=127.0.0.1," + SqlServerStandIn.Start(0, "RecruitVietnamDb", dataFile) + ";User ID=sa;Password=x;Database=";
		}

		/// <summary>
		/// The ProvinceName of each row that the class's own method returns.
		/// </summary>
		private static string[] Provinces(dynamic sqlServer, string countryName)
		{
			DataTable provinces = sqlServer is SQLServer ? sqlServer.GetProvince(countryName) : sqlServer.GetProvinces(countryName);
			return provinces.Rows.Cast<DataRow>().Select(row => (string)row["ProvinceName"]).ToArray();
		}
	#endregion
}
