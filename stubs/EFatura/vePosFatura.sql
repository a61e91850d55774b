-- The e-invoice service's own database (vePosFatura), which the service's installation makes on
-- the SQL Server: the tables and columns the program reads and writes there (SqlData
-- vePosEAdisyon*, vePosFaturaCariKontrol, getEFaturaFirma, getBillHeaders, InvoiceModel).
IF NOT EXISTS (SELECT 1 FROM sys.databases WHERE [name] = 'vePosFatura')
CREATE DATABASE vePosFatura
GO

IF OBJECT_ID('vePosFatura.dbo.BillHeads') IS NULL
CREATE TABLE vePosFatura.dbo.BillHeads (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [IND] int NULL,
    [Senaryo] nvarchar(50) NULL,
    [CreditNoteTypeCode] nvarchar(50) NULL,
    [Evrakno] nvarchar(50) NULL,
    [GibEvrakNo] nvarchar(50) NULL,
    [UUID] nvarchar(50) NULL,
    [PB] nvarchar(10) NULL,
    [Tarih] datetime NULL,
    [CariId] int NULL,
    [VKN] nvarchar(20) NULL,
    [TCKN] nvarchar(20) NULL,
    [FirmaAdi] nvarchar(250) NULL,
    [FirmaId] int NULL,
    [SaticiMasaNo] nvarchar(100) NULL,
    [SaticiKullanici] nvarchar(100) NULL,
    [Tutar] decimal(18,2) NULL,
    [TaxToplam] decimal(18,2) NULL,
    [KDVTutari] decimal(18,2) NULL,
    [BrutTutar] decimal(18,2) NULL,
    [AraToplam] decimal(18,2) NULL,
    [IskontoToplami] decimal(18,2) NULL,
    [YaziylaTutar] nvarchar(450) NULL,
    [Aciklama] nvarchar(450) NULL,
    [AdresPosta] nvarchar(900) NULL,
    [EMAIL] nvarchar(200) NULL,
    [VergiDairesi] nvarchar(100) NULL,
    [AdisyonBaslangicTarihi] datetime NULL,
    [AdisyonBitisTarihi] datetime NULL,
    [AdisyonOKCSeriNo] nvarchar(50) NULL,
    [AdisyonEFaturaETTN] nvarchar(100) NULL,
    [AdisyonEArsivETTN] nvarchar(100) NULL,
    [AdisyonEfaturaEArsivTarihi] datetime NULL,
    [BillHTML] nvarchar(max) NULL,
    [BillType] int NULL,
    [STATUS] int NULL,
    [SENTSTATUS] int NULL,
    [Message] nvarchar(max) NULL,
    [IPTAL] bit NULL,
    [BelgeOzelKod1] nvarchar(100) NULL,
    [BelgeOzelKod2] nvarchar(100) NULL,
    [BelgeOzelKod3] nvarchar(100) NULL,
    [BelgeOzelKod4] nvarchar(100) NULL,
    [BelgeOzelKod5] nvarchar(100) NULL,
    [BelgeOzelKod6] nvarchar(100) NULL,
    [BelgeOzelKod7] nvarchar(100) NULL,
    [BelgeOzelKod8] nvarchar(100) NULL,
    [BelgeOzelKod9] nvarchar(100) NULL
)
GO

IF OBJECT_ID('vePosFatura.dbo.BillDetails') IS NULL
CREATE TABLE vePosFatura.dbo.BillDetails (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [BillHeadId] int NULL,
    [IND] int NULL,
    [Stokkodu] nvarchar(250) NULL,
    [Malincinsi] nvarchar(250) NULL,
    [Aciklama] nvarchar(450) NULL,
    [Tutar] decimal(18,2) NULL,
    [Iskonto] decimal(18,2) NULL,
    [KDV] decimal(18,2) NULL,
    [Miktar] decimal(18,3) NULL,
    [BirimMiktar] decimal(18,3) NULL,
    [BirimAdi] nvarchar(50) NULL,
    [ISK1] decimal(18,2) NULL,
    [ISK2] decimal(18,2) NULL,
    [ISK3] decimal(18,2) NULL,
    [ISK4] decimal(18,2) NULL,
    [ISKTUTAR1] decimal(18,2) NULL,
    [ISKTUTAR2] decimal(18,2) NULL,
    [ISKTUTAR3] decimal(18,2) NULL,
    [ISKTUTAR4] decimal(18,2) NULL,
    [GercekToplam] decimal(18,2) NULL,
    [ManufacturersItemIdentification] nvarchar(100) NULL,
    [StokOzelKod1] nvarchar(100) NULL,
    [StokOzelKod2] nvarchar(100) NULL,
    [StokOzelKod3] nvarchar(100) NULL,
    [StokOzelKod4] nvarchar(100) NULL,
    [StokOzelKod5] nvarchar(100) NULL,
    [StokOzelKod6] nvarchar(100) NULL,
    [StokOzelKod7] nvarchar(100) NULL,
    [StokOzelKod8] nvarchar(100) NULL,
    [StokOzelKod9] nvarchar(100) NULL,
    [StokOzelKod10] nvarchar(100) NULL
)
GO

IF OBJECT_ID('vePosFatura.dbo.InvoiceHeads') IS NULL
CREATE TABLE vePosFatura.dbo.InvoiceHeads (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [IND] int NULL,
    [InvoiceType] int NULL,
    [STATUS] int NULL
)
GO

IF OBJECT_ID('vePosFatura.dbo.Caris') IS NULL
CREATE TABLE vePosFatura.dbo.Caris (
    [CariId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [IND] int NULL,
    [VERGINO] nvarchar(20) NULL,
    [UNVAN] nvarchar(250) NULL
)
GO

IF OBJECT_ID('vePosFatura.dbo.Firmas') IS NULL
CREATE TABLE vePosFatura.dbo.Firmas (
    [FirmaId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Donem] int NULL
)
GO
