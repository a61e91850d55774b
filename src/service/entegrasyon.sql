-- Schema of the integration database (SqlDatabaseConnector with isIntegration): the tables that
-- IntegrationModel reads and writes through its own connection, and Value for the named values
-- (DB_VERSION). Batches are split on a line holding GO; each statement can run again without harm.

IF OBJECT_ID('dbo.Value') IS NULL
CREATE TABLE [dbo].[Value] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [Value] nvarchar(max) NULL,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.Branch') IS NULL
CREATE TABLE [dbo].[Branch] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Server] nvarchar(200) NULL,
    [UserName] nvarchar(100) NULL,
    [Password] nvarchar(100) NULL,
    [Db] int NULL,
    [SefCustomer] int NULL,
    [PaketCustomer] int NULL,
    [Store] int NULL,
    [Bank] int NULL,
    [Branch] int NULL,
    [Case] int NULL,
    [EndTime] datetime NULL,
    [Company] nvarchar(50) NULL,
    [Firma] int NULL,
    [Donem] int NULL,
    [Kaynak] int NULL DEFAULT 0,
    [MaliyetHesapSekli] int NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.Integration') IS NULL
CREATE TABLE [dbo].[Integration] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DbName] nvarchar(128) NULL,
    [TableName] nvarchar(128) NULL,
    [pKeyName] nvarchar(128) NULL,
    [pKeyValue] nvarchar(100) NULL,
    [docNum] int NULL,
    [izahat] int NULL,
    [cost] decimal(18,4) NULL DEFAULT 0,
    [Company] nvarchar(50) NULL,
    [Period] nvarchar(50) NULL,
    [Sdate] datetime NULL,
    [Edate] datetime NULL
)
GO
