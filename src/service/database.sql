-- Schema the program runs at start (SqlDatabaseConnector.Update): every table, view and
-- function that the SQL in src/ uses, with the columns the code reads and writes.
-- Batches are split on a line holding GO; each statement can run again without harm.

IF OBJECT_ID('dbo.Bill') IS NULL
CREATE TABLE [dbo].[Bill] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Date] datetime NULL,
    [UserName] nvarchar(100) NULL,
    [ProductName] nvarchar(250) NULL,
    [ProductId] int NULL,
    [Choice1Id] int NULL,
    [Choice2Id] int NULL,
    [Options] nvarchar(max) NULL,
    [Price] decimal(18,2) NULL,
    [Quantity] decimal(18,3) NULL,
    [Comment] nvarchar(250) NULL,
    [HeaderId] int NULL,
    [OrderId] int NULL,
    [OriginalPrice] decimal(18,2) NULL,
    [Printed] bit NULL DEFAULT 0,
    [OrderState] int NULL,
    [CampaignFree] bit NULL DEFAULT 0,
    [CampaignSold] bit NULL DEFAULT 0,
    [Canceling] bit NULL DEFAULT 0,
    [Aktarildi] bit NULL DEFAULT 0,
    [CampaignDetailId] int NULL,
    [isReady] int NULL DEFAULT 0,
    [isSee] bit NULL DEFAULT 0,
    [ReadyDate] datetime NULL,
    [UserK] nvarchar(100) NULL,
    [ExtOrderNo] nvarchar(100) NULL,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0,
    [VatRate] decimal(18,2) NULL,
    [Zayi] bit NULL DEFAULT 0,
    [Ikram] bit NULL DEFAULT 0,
    [MenuName] nvarchar(200) NULL,
    [MenuSiraNo] int NULL,
    [AktarimDurumu] int NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.BillHeader') IS NULL
CREATE TABLE [dbo].[BillHeader] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [BillType] int NULL,
    [BillState] int NULL,
    [TableNumber] nvarchar(100) NULL,
    [SubBillNo] int NULL,
    [PaymentId] int NULL,
    [Persons] int NULL DEFAULT 0,
    [Fisno] nvarchar(50) NULL,
    [DailyBillNumber] int NULL,
    [TableGroupId] int NULL,
    [FormalBillId] int NULL,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.OrderHeader') IS NULL
CREATE TABLE [dbo].[OrderHeader] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Date] datetime NULL,
    [UserName] nvarchar(100) NULL
)
GO

IF OBJECT_ID('dbo.DeletedBill') IS NULL
CREATE TABLE [dbo].[DeletedBill] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Date] datetime NULL,
    [UserName] nvarchar(100) NULL,
    [TableNumber] nvarchar(100) NULL,
    [ProductName] nvarchar(250) NULL,
    [ProductId] int NULL,
    [Choice1Id] int NULL,
    [Choice2Id] int NULL,
    [Options] nvarchar(max) NULL,
    [Price] decimal(18,2) NULL,
    [Quantity] decimal(18,3) NULL,
    [Comment] nvarchar(250) NULL,
    [HeaderId] int NULL,
    [OrderId] int NULL,
    [OriginalPrice] decimal(18,2) NULL,
    [Printed] bit NULL,
    [OrderState] int NULL,
    [CampaignFree] bit NULL,
    [CampaignSold] bit NULL,
    [Canceling] bit NULL,
    [Aktarildi] bit NULL DEFAULT 0,
    [CampaignDetailId] int NULL,
    [isReady] int NULL,
    [isSee] bit NULL,
    [ReadyDate] datetime NULL,
    [UserK] nvarchar(100) NULL,
    [ExtOrderNo] nvarchar(100) NULL,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0,
    [VatRate] decimal(18,2) NULL,
    [Zayi] bit NULL,
    [Ikram] bit NULL,
    [MenuName] nvarchar(200) NULL,
    [MenuSiraNo] int NULL,
    [AktarimDurumu] int NULL,
    [BillState] int NULL,
    [BillType] int NULL,
    [SubBillNo] int NULL,
    [PaymentId] int NULL,
    [Persons] int NULL,
    [Fisno] nvarchar(50) NULL,
    [DailyBillNumber] int NULL,
    [TableGroupId] int NULL,
    [DeletingUserName] nvarchar(100) NULL,
    [DeletingTime] datetime NULL,
    [BillId] int NULL,
    [DeleteReason] nvarchar(250) NULL,
    [DeleteDetails] nvarchar(max) NULL,
    [Integration] bit NULL DEFAULT 0,
    [DailyNumber] int NULL
)
GO

IF OBJECT_ID('dbo.Payment') IS NULL
CREATE TABLE [dbo].[Payment] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TableNo] nvarchar(100) NULL,
    [CashPayment] decimal(18,2) NULL,
    [CreditPayment] decimal(18,2) NULL,
    [TicketPayment] decimal(18,2) NULL,
    [OnlinePayment] decimal(18,2) NULL,
    [Discount] decimal(18,2) NULL,
    [Debit] decimal(18,2) NULL,
    [CustomerName] nvarchar(200) NULL,
    [PaymentTime] datetime NULL,
    [ReceivedByUserName] nvarchar(100) NULL,
    [HeaderId] int NULL,
    [DiscountReason] nvarchar(250) NULL,
    [PersonName] nvarchar(200) NULL,
    [InvoiceNo] nvarchar(50) NULL,
    [IdentificationNo] nvarchar(50) NULL,
    [KrediKarti] nvarchar(100) NULL,
    [YemekKarti] nvarchar(100) NULL,
    [OnlineOdeme] nvarchar(100) NULL,
    [Deliverer] nvarchar(100) NULL,
    [FastSale] bit NULL DEFAULT 0,
    [Description] nvarchar(450) NULL,
    [ETTN] nvarchar(100) NULL,
    [EFaturaTipi] nvarchar(50) NULL,
    [BelgeNotu] nvarchar(450) NULL,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.PaymentPaket') IS NULL
CREATE TABLE [dbo].[PaymentPaket] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TableNo] nvarchar(100) NULL,
    [CashPayment] decimal(18,2) NULL,
    [CreditPayment] decimal(18,2) NULL,
    [TicketPayment] decimal(18,2) NULL,
    [OnlinePayment] decimal(18,2) NULL,
    [Discount] decimal(18,2) NULL,
    [Debit] decimal(18,2) NULL,
    [CustomerName] nvarchar(200) NULL,
    [PaymentTime] datetime NULL,
    [ReceivedByUserName] nvarchar(100) NULL,
    [HeaderId] int NULL,
    [DiscountReason] nvarchar(250) NULL,
    [PersonName] nvarchar(200) NULL,
    [InvoiceNo] nvarchar(50) NULL,
    [IdentificationNo] nvarchar(50) NULL,
    [KrediKarti] nvarchar(100) NULL,
    [YemekKarti] nvarchar(100) NULL,
    [OnlineOdeme] nvarchar(100) NULL,
    [Deliverer] nvarchar(100) NULL,
    [FastSale] bit NULL DEFAULT 0,
    [Description] nvarchar(450) NULL,
    [ETTN] nvarchar(100) NULL,
    [EFaturaTipi] nvarchar(50) NULL,
    [BelgeNotu] nvarchar(450) NULL,
    [AktarimDurumu] int NULL DEFAULT 0,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.PaymentDetails') IS NULL
CREATE TABLE [dbo].[PaymentDetails] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PaymentId] int NULL,
    [PaymentMethod] nvarchar(100) NULL,
    [PaymentDetail] nvarchar(450) NULL,
    [Amount] decimal(18,2) NULL,
    [ReceivedByUserName] nvarchar(100) NULL,
    [PaymentTime] datetime NULL,
    [KasaAciklama] nvarchar(450) NULL
)
GO

IF OBJECT_ID('dbo.PaymentMethods') IS NULL
CREATE TABLE [dbo].[PaymentMethods] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PaymentGroup] nvarchar(100) NULL,
    [PaymentMethod] nvarchar(100) NULL,
    [VisibleType] int NULL DEFAULT 0,
    [PaymentAccount] int NULL
)
GO

IF OBJECT_ID('dbo.PrePayment') IS NULL
CREATE TABLE [dbo].[PrePayment] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TableNumber] nvarchar(100) NULL,
    [CashPayment] decimal(18,2) NULL,
    [CreditPayment] decimal(18,2) NULL,
    [TicketPayment] decimal(18,2) NULL,
    [OnlinePayment] decimal(18,2) NULL,
    [Discount] decimal(18,2) NULL,
    [Total] decimal(18,2) NULL,
    [PaymentTime] datetime NULL,
    [UserName] nvarchar(100) NULL,
    [KrediKarti] nvarchar(100) NULL,
    [YemekKarti] nvarchar(100) NULL,
    [Online] nvarchar(100) NULL,
    [Pos] nvarchar(100) NULL,
    [Details] nvarchar(max) NULL,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.DebitPayment') IS NULL
CREATE TABLE [dbo].[DebitPayment] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CustomerName] nvarchar(200) NULL,
    [Date] datetime NULL,
    [CashPayment] decimal(18,2) NULL,
    [CreditPayment] decimal(18,2) NULL,
    [TicketPayment] decimal(18,2) NULL,
    [ReceivedByUserName] nvarchar(100) NULL,
    [Discount] decimal(18,2) NULL,
    [Description] nvarchar(450) NULL
)
GO

IF OBJECT_ID('dbo.Collect') IS NULL
CREATE TABLE [dbo].[Collect] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Deliverer] nvarchar(100) NULL,
    [CashPayment] decimal(18,2) NULL,
    [CreditPayment] decimal(18,2) NULL,
    [TicketPayment] decimal(18,2) NULL,
    [OnlinePayment] decimal(18,2) NULL,
    [PaymentTime] datetime NULL,
    [ReceivedByUserName] nvarchar(100) NULL,
    [Discount] decimal(18,2) NULL,
    [SubType] nvarchar(50) NULL
)
GO

IF OBJECT_ID('dbo.CollectPaid') IS NULL
CREATE TABLE [dbo].[CollectPaid] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Deliverer] nvarchar(100) NULL,
    [CashPayment] decimal(18,2) NULL,
    [CreditPayment] decimal(18,2) NULL,
    [TicketPayment] decimal(18,2) NULL,
    [OnlinePayment] decimal(18,2) NULL,
    [PaymentTime] datetime NULL,
    [ReceivedByUserName] nvarchar(100) NULL,
    [Discount] decimal(18,2) NULL,
    [SubType] nvarchar(50) NULL
)
GO

IF OBJECT_ID('dbo.DirectTransaction') IS NULL
CREATE TABLE [dbo].[DirectTransaction] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [Date] datetime NULL,
    [Description] nvarchar(450) NULL,
    [Total] decimal(18,2) NULL,
    [Customer] nvarchar(200) NULL,
    [CustomerId] int NULL
)
GO

IF OBJECT_ID('dbo.Customer') IS NULL
CREATE TABLE [dbo].[Customer] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CustomerName] nvarchar(200) NULL,
    [TaxOffice] nvarchar(100) NULL,
    [TaxNumber] nvarchar(50) NULL,
    [Address1] nvarchar(450) NULL,
    [Address2] nvarchar(450) NULL,
    [PhoneNumber] nvarchar(50) NULL,
    [CustomerCode] nvarchar(50) NULL,
    [FullName] nvarchar(200) NULL,
    [DiscountRate] decimal(18,2) NULL,
    [Category] nvarchar(100) NULL,
    [CreditAllowance] decimal(18,2) NULL,
    [Adi] nvarchar(100) NULL,
    [Soyadi] nvarchar(100) NULL,
    [EPosta] nvarchar(100) NULL,
    [TicariSicilNo] nvarchar(50) NULL,
    [EFaturaUser] bit NULL DEFAULT 0,
    [Aktarildi] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.Deliverer') IS NULL
CREATE TABLE [dbo].[Deliverer] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(100) NULL
)
GO

IF OBJECT_ID('dbo.PhoneOrderHeader') IS NULL
CREATE TABLE [dbo].[PhoneOrderHeader] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [HeaderId] int NULL,
    [CreationTime] datetime NULL,
    [CreatedByUserName] nvarchar(100) NULL,
    [PaketEntegrasyonId] int NULL,
    [Address] nvarchar(max) NULL,
    [CustomerName] nvarchar(50) NULL,
    [OrderNo] nvarchar(50) NULL,
    [OrderOwnerName] nvarchar(50) NULL,
    [PaymentNote] nvarchar(450) NULL,
    [PhoneNumber] nvarchar(50) NULL,
    [Deliverer] nvarchar(50) NULL,
    [Paid] bit NULL DEFAULT 0,
    [Directions] nvarchar(450) NULL,
    [CustomerNote] nvarchar(450) NULL,
    [Discount] decimal(18,2) NULL DEFAULT 0,
    [TrackingNumber] nvarchar(150) NULL,
    [AssignDate] datetime NULL,
    [PaymentDetail] nvarchar(450) NULL,
    [DailyNumber] int NULL,
    [ScheduledDate] datetime NULL,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.PhoneDictionary') IS NULL
CREATE TABLE [dbo].[PhoneDictionary] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PhoneNumber] nvarchar(50) NULL,
    [Address] nvarchar(max) NULL,
    [CustomerName] nvarchar(200) NULL,
    [OrderOwnerName] nvarchar(200) NULL,
    [LastPaymentNote] nvarchar(450) NULL,
    [Directions] nvarchar(450) NULL,
    [LastCustomerNote] nvarchar(450) NULL,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.PhoneOrderJson') IS NULL
CREATE TABLE [dbo].[PhoneOrderJson] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TrackingNumber] nvarchar(150) NULL,
    [Json] nvarchar(max) NULL,
    [Token] nvarchar(max) NULL,
    [Status] nvarchar(50) NULL
)
GO

IF OBJECT_ID('dbo.PaketEntegrasyon') IS NULL
CREATE TABLE [dbo].[PaketEntegrasyon] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [paket_type] int NULL,
    [CompanyName] nvarchar(200) NULL,
    [gtRestaurantId] nvarchar(100) NULL,
    [gtRestaurantSK] nvarchar(200) NULL,
    [gtToken] nvarchar(max) NULL,
    [gtTokenEndTime] datetime NULL
)
GO

IF OBJECT_ID('dbo.Product') IS NULL
CREATE TABLE [dbo].[Product] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductName] nvarchar(250) NULL,
    [ProductGroup] nvarchar(200) NULL,
    [ProductCode] nvarchar(50) NULL,
    [Order] nvarchar(50) NULL,
    [Price] decimal(18,2) NULL,
    [VatRate] decimal(18,2) NULL,
    [FreeItem] bit NULL DEFAULT 0,
    [Favorites] nvarchar(200) NULL,
    [ProductType] nvarchar(50) NULL,
    [InvoiceName] nvarchar(200) NULL,
    [SkipOptionSelection] bit NULL DEFAULT 0,
    [Plu] nvarchar(50) NULL,
    [Aktarildi] bit NULL DEFAULT 0,
    [HasBom] bit NULL DEFAULT 0,
    [HasOptions] bit NULL DEFAULT 0,
    [StockCode] nvarchar(50) NULL,
    [IstisnaKodu] nvarchar(50) NULL,
    [OzelMatrahKodu] nvarchar(50) NULL,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0,
    [DefaultOptions] nvarchar(max) NULL
)
GO

IF OBJECT_ID('dbo.Choice1') IS NULL
CREATE TABLE [dbo].[Choice1] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NULL,
    [Name] nvarchar(200) NULL,
    [Price] decimal(18,2) NULL,
    [Order] int NULL,
    [Aktarildi] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.Choice2') IS NULL
CREATE TABLE [dbo].[Choice2] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NULL,
    [Choice1Id] int NULL,
    [Name] nvarchar(200) NULL,
    [Price] decimal(18,2) NULL,
    [Order] int NULL,
    [Aktarildi] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.Options') IS NULL
CREATE TABLE [dbo].[Options] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NULL,
    [Name] nvarchar(200) NULL,
    [Price] decimal(18,2) NULL,
    [Category] nvarchar(200) NULL,
    [Quantitative] nvarchar(50) NULL,
    [Order] int NULL,
    [Aktarildi] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.OptionCats') IS NULL
CREATE TABLE [dbo].[OptionCats] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NULL,
    [Name] nvarchar(200) NULL,
    [Order] int NULL,
    [Aktarildi] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.ProductEqu') IS NULL
CREATE TABLE [dbo].[ProductEqu] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductName] nvarchar(250) NULL,
    [EquProductName] nvarchar(250) NULL,
    [choice1Id] int NULL,
    [choice2Id] int NULL,
    [Multiplier] decimal(18,3) NULL
)
GO

IF OBJECT_ID('dbo.OptionsEqu') IS NULL
CREATE TABLE [dbo].[OptionsEqu] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductEquId] int NULL,
    [ProductName] nvarchar(250) NULL,
    [Options] nvarchar(200) NULL,
    [EquOptions] nvarchar(200) NULL,
    [EquProduct] nvarchar(250) NULL
)
GO

IF OBJECT_ID('dbo.Menu') IS NULL
CREATE TABLE [dbo].[Menu] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MenuName] nvarchar(200) NULL,
    [Price] decimal(18,2) NULL,
    [ChoiceCount] int NULL,
    [Active] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.MenuProduct') IS NULL
CREATE TABLE [dbo].[MenuProduct] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MenuId] int NULL,
    [ProductName] nvarchar(250) NULL,
    [Price] decimal(18,2) NULL
)
GO

IF OBJECT_ID('dbo.ProductTemplate') IS NULL
CREATE TABLE [dbo].[ProductTemplate] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL
)
GO

IF OBJECT_ID('dbo.ProductTemplatePrice') IS NULL
CREATE TABLE [dbo].[ProductTemplatePrice] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TemplateId] int NULL,
    [ProductId] int NULL,
    [Choice1Id] int NULL,
    [Choice2Id] int NULL,
    [OptionsId] int NULL,
    [MenuId] int NULL,
    [Price] decimal(18,2) NULL
)
GO

IF OBJECT_ID('dbo.ProductTemplateAutomation') IS NULL
CREATE TABLE [dbo].[ProductTemplateAutomation] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TemplateName] nvarchar(200) NULL,
    [DateStart] datetime NULL,
    [DateEnd] datetime NULL,
    [TimeStart] nvarchar(20) NULL,
    [TimeEnd] nvarchar(20) NULL,
    [DaysOfWeek] nvarchar(50) NULL
)
GO

IF OBJECT_ID('dbo.TemplateOverrides') IS NULL
CREATE TABLE [dbo].[TemplateOverrides] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TableGroup] nvarchar(200) NULL,
    [CustomerCategory] nvarchar(100) NULL,
    [TemplateName] nvarchar(200) NULL
)
GO

IF OBJECT_ID('dbo.ProductImage') IS NULL
CREATE TABLE [dbo].[ProductImage] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NULL,
    [ProductGroup] nvarchar(200) NULL,
    [Menu] nvarchar(200) NULL,
    [Image] nvarchar(500) NULL
)
GO

IF OBJECT_ID('dbo.UserProducts') IS NULL
CREATE TABLE [dbo].[UserProducts] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(100) NULL,
    [ProductId] int NULL
)
GO

IF OBJECT_ID('dbo.Bom') IS NULL
CREATE TABLE [dbo].[Bom] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductName] nvarchar(250) NULL,
    [ProductId] int NULL,
    [MaterialName] nvarchar(250) NULL,
    [Quantity] decimal(18,3) NULL,
    [Unit] nvarchar(50) NULL,
    [StokID] int NULL,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.BomOptions') IS NULL
CREATE TABLE [dbo].[BomOptions] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductName] nvarchar(250) NULL,
    [OptionsId] int NULL,
    [OptionsName] nvarchar(200) NULL,
    [OptionsName2] nvarchar(200) NULL,
    [Menu] nvarchar(200) NULL,
    [MaterialName] nvarchar(250) NULL,
    [Quantity] decimal(18,3) NULL,
    [Unit] nvarchar(50) NULL,
    [StokID] int NULL,
    [MaliyetDahil] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.Material') IS NULL
CREATE TABLE [dbo].[Material] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MaterialName] nvarchar(250) NULL,
    [Unit] nvarchar(50) NULL
)
GO

IF OBJECT_ID('dbo.MaterialTransaction') IS NULL
CREATE TABLE [dbo].[MaterialTransaction] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TransactionType] int NULL,
    [Branch] nvarchar(100) NULL,
    [Department] nvarchar(100) NULL,
    [MaterialName] nvarchar(250) NULL,
    [Quantity] decimal(18,3) NULL,
    [Price] decimal(18,2) NULL,
    [Date] datetime NULL
)
GO

IF OBJECT_ID('dbo.Production') IS NULL
CREATE TABLE [dbo].[Production] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductName] nvarchar(250) NULL,
    [Quantity] decimal(18,3) NULL,
    [Price] decimal(18,4) NULL,
    [Branch] nvarchar(100) NULL,
    [Department] nvarchar(100) NULL,
    [Date] datetime NULL
)
GO

IF OBJECT_ID('dbo.StockLevel') IS NULL
CREATE TABLE [dbo].[StockLevel] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductName] nvarchar(250) NULL,
    [CriticalLevel] decimal(18,3) NULL,
    [Inventory] decimal(18,3) NULL,
    [LastBillId] int NULL
)
GO

IF OBJECT_ID('dbo.Cost') IS NULL
CREATE TABLE [dbo].[Cost] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CountId] int NULL,
    [ProductName] nvarchar(250) NULL,
    [Options] nvarchar(450) NULL,
    [Cost] decimal(18,2) NULL,
    [BomCost] decimal(18,2) NULL,
    [CostStart] datetime NULL,
    [CostEnd] datetime NULL
)
GO

IF OBJECT_ID('dbo.SayimBaslik') IS NULL
CREATE TABLE [dbo].[SayimBaslik] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SayimTarihi] datetime NULL,
    [SayimSonlandi] bit NULL DEFAULT 0,
    [SayimGonderildi] int NULL DEFAULT 0,
    [GirisBelgeNo] nvarchar(50) NULL,
    [CikisBelgeNo] nvarchar(50) NULL,
    [FirmaId] int NULL,
    [DonemId] int NULL,
    [DepoId] int NULL,
    [SubeId] int NULL,
    [KasaId] int NULL
)
GO

IF OBJECT_ID('dbo.SayimDetay') IS NULL
CREATE TABLE [dbo].[SayimDetay] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SayimId] int NULL,
    [STOKIND] int NULL,
    [SAYIM] decimal(18,3) NULL,
    [ENVANTER_ORG] decimal(18,3) NULL,
    [ZAYI] decimal(18,3) NULL,
    [ALISFIYATI] decimal(18,2) NULL,
    [MALIYET] decimal(18,2) NULL,
    [KAYNAK] int NULL,
    [BIRIMID] int NULL
)
GO

IF OBJECT_ID('dbo.Shift') IS NULL
CREATE TABLE [dbo].[Shift] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Starts] datetime NULL,
    [Ends] datetime NULL,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.TableGroups') IS NULL
CREATE TABLE [dbo].[TableGroups] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [Prefix] nvarchar(450) NULL,
    [TableCount] int NULL,
    [Aktarildi] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.TableLock') IS NULL
CREATE TABLE [dbo].[TableLock] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TableNumber] nvarchar(100) NULL,
    [UserName] nvarchar(100) NULL,
    [Locked] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.ReservationList') IS NULL
CREATE TABLE [dbo].[ReservationList] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ReservationName] nvarchar(200) NULL,
    [ReservationPhone] nvarchar(50) NULL,
    [ReservationName2] nvarchar(200) NULL,
    [ReservationPhone2] nvarchar(50) NULL,
    [NumberOfPersons] int NULL DEFAULT 0,
    [Man] int NULL DEFAULT 0,
    [Woman] int NULL DEFAULT 0,
    [Child] int NULL DEFAULT 0,
    [Date] datetime NULL,
    [StartTime] nvarchar(20) NULL,
    [EndTime] nvarchar(20) NULL,
    [TableGroupId] int NULL,
    [TableNumber] nvarchar(100) NULL,
    [Note] nvarchar(max) NULL,
    [Confirm] bit NULL DEFAULT 0,
    [Completed] bit NULL DEFAULT 0,
    [HeaderId] int NULL,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.UserLogin') IS NULL
CREATE TABLE [dbo].[UserLogin] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(100) NULL,
    [ComputerName] nvarchar(250) NULL,
    [IpAddress] nvarchar(50) NULL,
    [LoginDate] datetime NULL
)
GO

IF OBJECT_ID('dbo.ReasonList') IS NULL
CREATE TABLE [dbo].[ReasonList] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Key] nvarchar(50) NULL,
    [Description] nvarchar(450) NULL,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.DefaultOptions') IS NULL
CREATE TABLE [dbo].[DefaultOptions] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductName] nvarchar(250) NULL,
    [Options] nvarchar(max) NULL,
    [Aktarildi] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.User') IS NULL
CREATE TABLE [dbo].[User] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(100) NULL,
    [Password] nvarchar(100) NULL,
    [Role] nvarchar(50) NULL,
    [ProductTemplate] nvarchar(200) NULL,
    [DrawerPort] nvarchar(50) NULL,
    [Deleted] bit NULL DEFAULT 0,
    [Aktarildi] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.Permission') IS NULL
CREATE TABLE [dbo].[Permission] (
    [UserName] nvarchar(100) NULL,
    [PermissionName] nvarchar(100) NULL,
    [PermissionValue] nvarchar(50) NULL,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0,
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY
)
GO

IF OBJECT_ID('dbo.Value') IS NULL
CREATE TABLE [dbo].[Value] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [Value] nvarchar(max) NULL,
    [Aktarildi] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.Appver') IS NULL
CREATE TABLE [dbo].[Appver] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [Value] nvarchar(max) NULL
)
GO

IF OBJECT_ID('dbo.VerInfo') IS NULL
CREATE TABLE [dbo].[VerInfo] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Versiyon] nvarchar(50) NULL,
    [_Content] nvarchar(max) NULL,
    [_File] varbinary(max) NULL,
    [Aktarildi] bit NULL DEFAULT 0,
    [IsSynced] bit NULL DEFAULT 0,
    [IsUpdated] bit NULL DEFAULT 0
)
GO

IF OBJECT_ID('dbo.DigiPan') IS NULL
CREATE TABLE [dbo].[DigiPan] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Message] nvarchar(max) NULL,
    [Date] datetime NULL
)
GO

IF OBJECT_ID('dbo.BillPrinter') IS NULL
CREATE TABLE [dbo].[BillPrinter] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(100) NULL,
    [ComputerName] nvarchar(100) NULL,
    [PrinterName] nvarchar(200) NULL
)
GO

IF OBJECT_ID('dbo.OrderPrinter') IS NULL
CREATE TABLE [dbo].[OrderPrinter] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(100) NULL,
    [ComputerName] nvarchar(100) NULL,
    [TablePrefix] nvarchar(100) NULL,
    [ProductName] nvarchar(250) NULL,
    [ProductGroup] nvarchar(200) NULL,
    [PrinterName] nvarchar(200) NULL
)
GO

IF OBJECT_ID('dbo.FormalBillPrinter') IS NULL
CREATE TABLE [dbo].[FormalBillPrinter] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(100) NULL,
    [ComputerName] nvarchar(100) NULL,
    [PrinterName] nvarchar(200) NULL
)
GO

IF OBJECT_ID('dbo.PrintJob') IS NULL
CREATE TABLE [dbo].[PrintJob] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Status] int NULL DEFAULT 0,
    [BillHeaderId] int NULL,
    [OrderHeaderId] int NULL,
    [JobType] int NULL,
    [UserName] nvarchar(100) NULL,
    [BillId] int NULL,
    [Discount] decimal(18,2) NULL,
    [ComputerName] nvarchar(100) NULL,
    [Data] nvarchar(max) NULL,
    [DateCreated] datetime NULL
)
GO

IF OBJECT_ID('dbo.EFaturaDurumKodlari') IS NULL
CREATE TABLE [dbo].[EFaturaDurumKodlari] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Kod] int NULL,
    [Durum] nvarchar(200) NULL
)
GO

IF OBJECT_ID('dbo.WeighingProducts') IS NULL
CREATE TABLE [dbo].[WeighingProducts] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductName] nvarchar(250) NULL
)
GO

IF OBJECT_ID('dbo.TeraPosDefs') IS NULL
CREATE TABLE [dbo].[TeraPosDefs] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(100) NULL,
    [IpAddress] nvarchar(50) NULL,
    [Port] int NULL
)
GO

IF OBJECT_ID('dbo.Campaign') IS NULL
CREATE TABLE [dbo].[Campaign] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CampaignName] nvarchar(200) NULL,
    [StartDate] datetime NULL,
    [EndDate] datetime NULL,
    [StartTime] nvarchar(20) NULL,
    [EndTime] nvarchar(20) NULL,
    [DaysOfWeek] nvarchar(50) NULL
)
GO

IF OBJECT_ID('dbo.CampaignDetail') IS NULL
CREATE TABLE [dbo].[CampaignDetail] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CampaignId] int NULL,
    [SoldQuantity] decimal(18,3) NULL,
    [FreeQuantity] decimal(18,3) NULL
)
GO

IF OBJECT_ID('dbo.CampaignProduct') IS NULL
CREATE TABLE [dbo].[CampaignProduct] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CampaignDetailId] int NULL,
    [ProductId] int NULL,
    [Choice1Id] int NULL,
    [Choice2Id] int NULL,
    [ProductName] nvarchar(250) NULL,
    [IsFree] bit NULL DEFAULT 0
)
GO

-- Products sold by weight (WeighingModel; Id is given by toggleWeighing) and the TeraPOS scales
-- (TeraPosUtil.getTeraPosDefs/saveTeraPosDef).
IF OBJECT_ID('dbo.WeighingProducts') IS NULL
CREATE TABLE [dbo].[WeighingProducts] (
    [Id] int NOT NULL PRIMARY KEY,
    [ProductName] nvarchar(250) NULL
)
GO

IF OBJECT_ID('dbo.TeraPosDefs') IS NULL
CREATE TABLE [dbo].[TeraPosDefs] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(50) NULL,
    [IpAddress] nvarchar(250) NULL,
    [Port] int NULL
)
GO

-- Bill lines with their header; the first columns keep the order of Order.cs.
IF OBJECT_ID('dbo.BillWithHeader') IS NOT NULL DROP VIEW dbo.BillWithHeader
GO
CREATE VIEW dbo.BillWithHeader AS
SELECT
    Bill.Id, Bill.Date, Bill.UserName, BillHeader.TableNumber, Bill.ProductName, Bill.ProductId,
    Bill.Choice1Id, Bill.Choice2Id, Bill.Options, Bill.Price, Bill.Quantity, Bill.Comment,
    Bill.HeaderId, Bill.OrderId, Bill.OriginalPrice, Bill.Printed, Bill.OrderState, Bill.CampaignFree,
    Bill.CampaignSold, Bill.Canceling, Bill.Aktarildi, Bill.CampaignDetailId, Bill.isReady, Bill.isSee,
    Bill.ReadyDate, Bill.UserK, Bill.ExtOrderNo, Bill.IsSynced, Bill.IsUpdated, Bill.VatRate,
    Bill.Zayi, Bill.Ikram, Bill.MenuName, Bill.MenuSiraNo, Bill.AktarimDurumu, BillHeader.BillState,
    BillHeader.BillType, BillHeader.SubBillNo, BillHeader.PaymentId, BillHeader.Persons, BillHeader.Fisno, BillHeader.DailyBillNumber,
    BillHeader.TableGroupId, PhoneOrderHeader.DailyNumber
FROM Bill
LEFT JOIN BillHeader ON BillHeader.Id = Bill.HeaderId
LEFT JOIN PhoneOrderHeader ON PhoneOrderHeader.HeaderId = Bill.HeaderId
GO

-- The same lines, read for the fiscal register.
IF OBJECT_ID('dbo.BillWithHeaderOKC') IS NOT NULL DROP VIEW dbo.BillWithHeaderOKC
GO
CREATE VIEW dbo.BillWithHeaderOKC AS
SELECT
    Bill.Id, Bill.Date, Bill.UserName, BillHeader.TableNumber, Bill.ProductName, Bill.ProductId,
    Bill.Choice1Id, Bill.Choice2Id, Bill.Options, Bill.Price, Bill.Quantity, Bill.Comment,
    Bill.HeaderId, Bill.OrderId, Bill.OriginalPrice, Bill.Printed, Bill.OrderState, Bill.CampaignFree,
    Bill.CampaignSold, Bill.Canceling, Bill.Aktarildi, Bill.CampaignDetailId, Bill.isReady, Bill.isSee,
    Bill.ReadyDate, Bill.UserK, Bill.ExtOrderNo, Bill.IsSynced, Bill.IsUpdated, Bill.VatRate,
    Bill.Zayi, Bill.Ikram, Bill.MenuName, Bill.MenuSiraNo, Bill.AktarimDurumu, BillHeader.BillState,
    BillHeader.BillType, BillHeader.SubBillNo, BillHeader.PaymentId, BillHeader.Persons, BillHeader.Fisno, BillHeader.DailyBillNumber,
    BillHeader.TableGroupId
FROM Bill
LEFT JOIN BillHeader ON BillHeader.Id = Bill.HeaderId
GO

-- Payments, read for the fiscal register.
IF OBJECT_ID('dbo.PaymentOKC') IS NOT NULL DROP VIEW dbo.PaymentOKC
GO
CREATE VIEW dbo.PaymentOKC AS
SELECT
    Id, HeaderId, CashPayment, CreditPayment, TicketPayment, OnlinePayment,
    Discount, Debit, OnlineOdeme
FROM Payment
GO

-- Next bill number of the day: one more than the highest number among headers with a line dated today.
IF OBJECT_ID('dbo.getDailyBillNumber') IS NOT NULL DROP FUNCTION dbo.getDailyBillNumber
GO
CREATE FUNCTION dbo.getDailyBillNumber() RETURNS int AS
BEGIN
    RETURN (SELECT ISNULL(MAX(DailyBillNumber), 0) + 1 FROM BillHeader
            WHERE Id IN (SELECT HeaderId FROM Bill WHERE [Date] >= CAST(GETDATE() AS date)))
END
GO

-- Splits @text at each @separator: dbo.SplitString(',', 'a,b') gives the rows s = 'a' and s = 'b'.
IF OBJECT_ID('dbo.SplitString') IS NOT NULL DROP FUNCTION dbo.SplitString
GO
CREATE FUNCTION dbo.SplitString(@separator nvarchar(10), @text nvarchar(max)) RETURNS TABLE AS
RETURN
(
    WITH parts AS (
        SELECT 0 AS a, CHARINDEX(@separator, @text + @separator) AS b
        UNION ALL
        SELECT b, CHARINDEX(@separator, @text + @separator, b + 1) FROM parts
        WHERE b < LEN(@text + @separator)
    )
    SELECT SUBSTRING(@text, a + 1, b - a - 1) AS s FROM parts
)
GO
