// Prints a country's provinces: dotnet run --project examples/Provinces -- "CONNECTION STRING" COUNTRY
using System;
using System.Data;

SQLServer sqlServer = new SQLServer(args[0]);
DataTable provinces = sqlServer.GetProvince(args[1]);
if (sqlServer.ErrorMessage != "") {
	Console.WriteLine("Error " + sqlServer.ErrorCode + ": " + sqlServer.ErrorMessage);
}
else {
	foreach (DataRow row in provinces.Rows) {
		Console.WriteLine(row["ProvinceName"]);
	}
}
