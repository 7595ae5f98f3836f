-- Creates the database that SQLServer.GetProvince and SQLServerComponent.GetProvinces call.
CREATE DATABASE RecruitVietnamDb;
GO
USE RecruitVietnamDb;
GO
CREATE TABLE Country (
	CountryId int IDENTITY PRIMARY KEY,
	CountryName nvarchar(100) NOT NULL UNIQUE
);
CREATE TABLE Province (
	ProvinceId int IDENTITY PRIMARY KEY,
	CountryId int NOT NULL REFERENCES Country (CountryId),
	ProvinceName nvarchar(100) NOT NULL
);
GO
CREATE PROCEDURE SPShowProvinces @CountryName nvarchar(100)
AS
SELECT Province.ProvinceName
FROM Province JOIN Country ON Country.CountryId = Province.CountryId
WHERE Country.CountryName = @CountryName
ORDER BY Province.ProvinceId;
GO
