-- The tables and views of Precision_App_Config that the launcher reads (plainest form).
CREATE TABLE Dealers (
    DealerID int NOT NULL,
    DealerCode nvarchar(10) NOT NULL,
    DealerName nvarchar(100) NOT NULL,
    DivisionCode nvarchar(2) NOT NULL,
    Country nvarchar(3) NOT NULL
);
GO
CREATE VIEW vwActiveDealerCodes AS
    SELECT DealerID, DealerCode, DealerName, DivisionCode, Country FROM Dealers;
GO
CREATE TABLE Dealer (
    DealerID int NOT NULL,
    UserName nvarchar(100) NOT NULL,
    Password nvarchar(100) NOT NULL,
    PasswordExpired bit NOT NULL
);
GO
CREATE TABLE Vehicle (
    Name nvarchar(50) NOT NULL,
    ModelLineId nvarchar(50) NOT NULL,
    VehicleKey nvarchar(20) NOT NULL,
    Brand nvarchar(20) NOT NULL
);
GO
CREATE TABLE Vehicle_OTD (
    VehicleKey nvarchar(20) NOT NULL,
    WholesaleVehicleName nvarchar(50) NOT NULL
);
GO
CREATE TABLE IDP_Settings (
    AppName nvarchar(50) NOT NULL,
    Property nvarchar(50) NOT NULL,
    Value nvarchar(400) NOT NULL
);
GO
