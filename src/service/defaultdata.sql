-- Rows a new database needs to start; runs once, right after the database is created.

-- The administrator. Login looks the user up by password (LoginModel.Authenticate ->
-- SqlData.getUserRow), and the user named Admin holds every permission, so no Permission rows
-- are needed for it. Password: 1234
INSERT INTO [User] (UserName, Password, Role, Deleted, Aktarildi, IsSynced, IsUpdated)
VALUES (N'Admin', N'1234', N'Admin', 0, 0, 0, 0)
GO

-- The card groups the payment screen asks for (DebitCardView: "Kredi Kartı", "Yemek Kartı");
-- PaymentAccount 0: the integration sends their card payments to the branch's bank.
INSERT INTO PaymentMethods (PaymentGroup, PaymentMethod, VisibleType, PaymentAccount) VALUES (N'Kredi Kartı', N'Kredi Kartı', 0, 0)
GO
INSERT INTO PaymentMethods (PaymentGroup, PaymentMethod, VisibleType, PaymentAccount) VALUES (N'Yemek Kartı', N'Yemek Kartı', 0, 0)
GO

-- One table group: tables A1 .. A20 (TableSelectionModel: Prefix + number, TableCount tables).
INSERT INTO TableGroups (Name, Prefix, TableCount, Aktarildi, IsSynced, IsUpdated) VALUES (N'Salon', N'A', 20, 0, 0, 0)
GO
