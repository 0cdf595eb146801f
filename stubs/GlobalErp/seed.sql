-- Seed of a Global ERP company database (the ERP and its database can't be had here), for the SQL Server
-- stand-in (stubs/SqlServer, MariaDB underneath, sql_mode MSSQL): just the tables, columns and the function
-- that the Global adapter's queries (045 Config/global.7.50.database.model.config, its inline SQL) and the
-- Global server stand-in (stubs/GlobalServer) use, with a few rows. Run by seed.sh as MariaDB's root; it
-- drops and makes the database GlobalDemo again. EvvilixImportProfile is not made here: the adapter's
-- SetupConnection makes it from the model.
DROP DATABASE IF EXISTS GlobalDemo;
CREATE DATABASE GlobalDemo;
USE GlobalDemo;

-- The builds of the installed ERP, newest by SystemDate; 750 picks the 7.50 model.
CREATE TABLE SubSystemInfo (SubSystemNo INT NOT NULL, Build VARCHAR(20) NOT NULL, SystemDate DATETIME NOT NULL);
INSERT INTO SubSystemInfo VALUES (1, '729.3', '2023-02-01 00:00:00'), (1, '750.12', '2024-03-01 00:00:00');

CREATE TABLE CompanyInformation (CompanyNo INT NOT NULL PRIMARY KEY, Name VARCHAR(100), LocalCurrency INT,
  OnlyGrossInvoicingYesNo INT NOT NULL DEFAULT 0);
INSERT INTO CompanyInformation VALUES (1, 'Demo AS', 1, 0);

-- ExchangeRate: the company currency's value of one unit; RoundingCode as GetCurrencyInfo reads it.
CREATE TABLE Currency (CurrencyNo INT NOT NULL PRIMARY KEY, CurrencyCode VARCHAR(3) NOT NULL, Name VARCHAR(50),
  ExchangeRate DECIMAL(18,6) NOT NULL DEFAULT 1, RoundingCode INT NOT NULL DEFAULT 8);
INSERT INTO Currency VALUES (1, 'NOK', 'Norske kroner', 1, 9), (2, 'EUR', 'Euro', 11.5, 8), (3, 'SEK', 'Svenske kroner', 1.0, 1);

CREATE TABLE Country (CountryNo INT NOT NULL PRIMARY KEY, Name VARCHAR(50), Alfa2Code VARCHAR(2), LanguageNo INT);
INSERT INTO Country VALUES (578, 'Norge', 'NO', 47), (752, 'Sverige', 'SE', 46), (208, 'Danmark', 'DK', 45), (826, 'Storbritannia', 'GB', 44);

CREATE TABLE Customer (CustomerNo INT NOT NULL PRIMARY KEY, Name VARCHAR(100), OrgNo VARCHAR(30),
  Address1 VARCHAR(100), Address2 VARCHAR(100), Address3 VARCHAR(100), PostCode VARCHAR(20), PostOffice VARCHAR(50),
  CountryNo INT, Phone VARCHAR(30), EmailAddress VARCHAR(100), WWWAddress VARCHAR(100), LanguageNo INT, CurrencyNo INT,
  PriceListNo INT NOT NULL DEFAULT 1, DiscountGrpCustNo INT NOT NULL DEFAULT 0, ChainNo INT NOT NULL DEFAULT 0,
  ProjectNo INT NOT NULL DEFAULT 0, VATCode INT NOT NULL DEFAULT 1, WareHouseNo INT NOT NULL DEFAULT 1,
  CreditLimit DECIMAL(18,2) NOT NULL DEFAULT 0, CreditBlockYesNo INT NOT NULL DEFAULT 0, Receivable DECIMAL(18,2) NOT NULL DEFAULT 0,
  Password VARCHAR(100), EvvilixImportProfileNo INT NOT NULL DEFAULT 0, LastUpdate DATETIME);
INSERT INTO Customer (CustomerNo, Name, OrgNo, Address1, PostCode, PostOffice, CountryNo, Phone, EmailAddress, LanguageNo,
  CurrencyNo, PriceListNo, DiscountGrpCustNo, VATCode, WareHouseNo, CreditLimit, CreditBlockYesNo, Receivable, EvvilixImportProfileNo, LastUpdate) VALUES
  (10001, 'Nordic Tools AS', '912345678', 'Storgata 1', '0155', 'Oslo', 578, '22000000', 'post@nordictools.no', 47, 1, 1, 1, 1, 1, 50000, 0, 12000, 1, '2024-01-15 10:00:00'),
  (10002, 'Svensk Bygg AB', '5560000000', 'Kungsgatan 2', '11143', 'Stockholm', 752, '081234567', 'info@svenskbygg.se', 46, 2, 2, 2, 0, 2, 10000, 1, 9500, 0, '2024-01-16 10:00:00');

CREATE TABLE Contact (ContactNo INT NOT NULL PRIMARY KEY, CustomerNo INT, Name VARCHAR(100), Title VARCHAR(50),
  Address1 VARCHAR(100), Address2 VARCHAR(100), Address3 VARCHAR(100), PostCode VARCHAR(20), PostOffice VARCHAR(50), CountryNo INT,
  Phone VARCHAR(30), MobilePhone VARCHAR(30), EmailAddress VARCHAR(100), LanguageNo INT, InActiveYesNo INT NOT NULL DEFAULT 0,
  Password VARCHAR(100), EvvilixImportProfileNo INT NOT NULL DEFAULT 0, LastUpdate DATETIME);
INSERT INTO Contact (ContactNo, CustomerNo, Name, Title, CountryNo, MobilePhone, EmailAddress, LanguageNo, EvvilixImportProfileNo, LastUpdate) VALUES
  (1, 10001, 'Kari Nordmann', 'Innkjøper', 578, '90000001', 'kari@nordictools.no', 47, 1, '2024-01-15 10:00:00'),
  (2, 10001, 'Ola Nordmann', 'Daglig leder', 578, '90000002', 'ola@nordictools.no', 47, 0, '2024-01-15 10:00:00'),
  (3, 10002, 'Sven Svensson', 'Inköpare', 752, '0701234567', 'sven@svenskbygg.se', 46, 0, '2024-01-16 10:00:00');

CREATE TABLE CustomerDeliveryAddress (DeliveryAddressNo INT NOT NULL PRIMARY KEY, CustomerNo INT, ContactNo INT,
  Name VARCHAR(100), Address1 VARCHAR(100), Address2 VARCHAR(100), PostCode VARCHAR(20), PostOffice VARCHAR(50), CountryNo INT);
INSERT INTO CustomerDeliveryAddress VALUES
  (1, 10001, 0, 'Nordic Tools lager', 'Lagerveien 5', NULL, '2000', 'Lillestrøm', 578),
  (2, 10001, 1, 'Kari Nordmann', 'Hjemmeveien 9', NULL, '0450', 'Oslo', 578),
  (3, 10002, 0, 'Svensk Bygg lager', 'Hamnvägen 3', NULL, '41101', 'Göteborg', 752);

CREATE TABLE MainGroup (MainGroupNo INT NOT NULL PRIMARY KEY, Name VARCHAR(50), ShowInShoppingCart INT NOT NULL DEFAULT 1);
INSERT INTO MainGroup VALUES (1, 'Verktøy', 1), (2, 'Festemidler', 1), (9, 'Frakt', 0);
CREATE TABLE IntermediateGroup (IntermediateGroupNo INT NOT NULL PRIMARY KEY, MainGroupNo INT, Name VARCHAR(50));
INSERT INTO IntermediateGroup VALUES (11, 1, 'Håndverktøy'), (12, 1, 'Elektroverktøy'), (21, 2, 'Skruer');
CREATE TABLE SubGroup (SubGroupNo INT NOT NULL PRIMARY KEY, IntermediateGroupNo INT, Name VARCHAR(50));
INSERT INTO SubGroup VALUES (111, 11, 'Hammere'), (121, 12, 'Drillere'), (211, 21, 'Treskruer');

-- ArtTypeNo 2 is a freight article. OutputVATCode 0 means no VAT.
CREATE TABLE Article (ArticleNo VARCHAR(30) NOT NULL PRIMARY KEY, Name VARCHAR(100), ArtTypeNo INT NOT NULL DEFAULT 1,
  MainGroupNo INT, IntermediateGroupNo INT, SubGroupNo INT, Price1 DECIMAL(18,2), Price2 DECIMAL(18,2), Price3 DECIMAL(18,2),
  OutputVATCode INT NOT NULL DEFAULT 1, VatPer DECIMAL(5,2) NOT NULL DEFAULT 25, DiscountGrpArtNo INT NOT NULL DEFAULT 0,
  EANNo VARCHAR(20), Weight DECIMAL(18,3), Volume DECIMAL(18,3), ShowOnWebYesNo INT NOT NULL DEFAULT 1, LastUpdate DATETIME);
INSERT INTO Article (ArticleNo, Name, ArtTypeNo, MainGroupNo, IntermediateGroupNo, SubGroupNo, Price1, Price2, Price3, OutputVATCode, VatPer, DiscountGrpArtNo, EANNo, Weight, Volume, ShowOnWebYesNo) VALUES
  ('H-100', 'Snekkerhammer 500 g', 1, 1, 11, 111, 200, 180, 160, 1, 25, 1, '7000000000011', 0.6, 0.002, 1),
  ('D-200', 'Drill 18 V', 1, 1, 12, 121, 1600, 1500, 1400, 1, 25, 1, '7000000000028', 1.9, 0.010, 1),
  ('S-300', 'Treskrue 4x40 (200 stk)', 1, 2, 21, 211, 80, 75, 70, 1, 25, 2, '7000000000035', 0.8, 0.001, 1),
  ('S-301', 'Treskrue 5x60 (100 stk)', 1, 2, 21, 211, 90, 85, 80, 1, 25, 2, '7000000000042', 0.9, 0.001, 0),
  ('F-900', 'Frakt', 2, 9, NULL, NULL, 150, 150, 150, 1, 25, 0, NULL, 0, 0, 1);

CREATE TABLE ArticleText (ArticleNo VARCHAR(30) NOT NULL, LanguageNo INT NOT NULL, Name VARCHAR(100), PRIMARY KEY (ArticleNo, LanguageNo));
INSERT INTO ArticleText VALUES ('H-100', 44, 'Claw hammer 500 g'), ('D-200', 44, 'Drill 18 V'), ('H-100', 46, 'Snickarhammare 500 g');

-- Add-on (accessory) articles of an article.
CREATE TABLE ArticleAddOn (ArticleNo VARCHAR(30) NOT NULL, AddOnArticleNo VARCHAR(30) NOT NULL, PRIMARY KEY (ArticleNo, AddOnArticleNo));
INSERT INTO ArticleAddOn VALUES ('D-200', 'S-300'), ('D-200', 'S-301');

-- The article's name in a language (the language number as text); the given name where it has none.
DELIMITER //
CREATE FUNCTION GetArticleText(p_ArticleNo VARCHAR(30), p_LanguageNo VARCHAR(10), p_Name VARCHAR(100)) RETURNS VARCHAR(100)
  READS SQL DATA
BEGIN
  RETURN COALESCE((SELECT T.Name FROM ArticleText T WHERE T.ArticleNo = p_ArticleNo AND CAST(T.LanguageNo AS CHAR) = p_LanguageNo), p_Name);
END //
DELIMITER ;

-- Discounts (percent) by customer and article discount group, for the server stand-in's prices.
CREATE TABLE Discount (DiscountGrpCustNo INT NOT NULL, DiscountGrpArtNo INT NOT NULL, DiscountI DECIMAL(5,2) NOT NULL DEFAULT 0,
  DiscountII DECIMAL(5,2) NOT NULL DEFAULT 0, DiscountIII DECIMAL(5,2) NOT NULL DEFAULT 0, PRIMARY KEY (DiscountGrpCustNo, DiscountGrpArtNo));
INSERT INTO Discount VALUES (1, 1, 10, 5, 0), (2, 2, 20, 0, 0);

CREATE TABLE Stock (ArticleNo VARCHAR(30) NOT NULL, WareHouseNo INT NOT NULL, UnitInStock DECIMAL(18,3) NOT NULL DEFAULT 0,
  QtyReserved DECIMAL(18,3) NOT NULL DEFAULT 0, PRIMARY KEY (ArticleNo, WareHouseNo));
INSERT INTO Stock VALUES ('H-100', 1, 40, 5), ('H-100', 2, 10, 0), ('D-200', 1, 3, 3), ('S-300', 1, 500, 20);

-- Orders (OrderStatus 9 = finished) and the copies of invoiced orders.
CREATE TABLE CustomerOrder (OrderNo INT NOT NULL PRIMARY KEY, CustomerNo INT, CustomerName VARCHAR(100), OrderDate DATETIME,
  OrderType INT, OrderStatus INT, CurrencyNo INT, DeliveryCustomerName VARCHAR(100), DeliveryAddress1 VARCHAR(100),
  DeliveryAddress2 VARCHAR(100), DeliveryAddress3 VARCHAR(100), DeliveryPostCode VARCHAR(20), DeliveryPostOffice VARCHAR(50),
  DeliveryCountryNo INT, InvoiceName1 VARCHAR(100), InvoiceAddress1 VARCHAR(100), InvoiceAddress2 VARCHAR(100),
  InvoiceAddress3 VARCHAR(100), InvoicePostCode VARCHAR(20), InvoicePostOffice VARCHAR(50), InvoiceCountryNo INT,
  Telephone VARCHAR(30), OurRef VARCHAR(50), CustomerPurchaseNo VARCHAR(50), ContactNoInvoice INT, NameContactNoInvoice VARCHAR(100),
  ShoppingCartID VARCHAR(50), TotalAmount DECIMAL(18,2) NOT NULL DEFAULT 0, TotalVAT DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalGross DECIMAL(18,2) NOT NULL DEFAULT 0, TotalDelivery DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalSpecialDuty DECIMAL(18,2) NOT NULL DEFAULT 0, TotalEvironmentDuty DECIMAL(18,2) NOT NULL DEFAULT 0);
CREATE TABLE CustomerOrderLine (OrderNo INT NOT NULL, LineNo INT NOT NULL, ArticleNo VARCHAR(30), Name VARCHAR(100),
  Quantity DECIMAL(18,3) NOT NULL DEFAULT 0, Price DECIMAL(18,2) NOT NULL DEFAULT 0, DiscountI DECIMAL(5,2) NOT NULL DEFAULT 0,
  DiscountII DECIMAL(5,2) NOT NULL DEFAULT 0, DiscountIII DECIMAL(5,2) NOT NULL DEFAULT 0, VatPer DECIMAL(5,2) NOT NULL DEFAULT 0,
  DeliveredQuantity DECIMAL(18,3) NOT NULL DEFAULT 0, PRIMARY KEY (OrderNo, LineNo));
CREATE TABLE CustomerOrderCopy LIKE CustomerOrder;
CREATE TABLE CustomerOrderLineCopy LIKE CustomerOrderLine;
INSERT INTO CustomerOrder (OrderNo, CustomerNo, CustomerName, OrderDate, OrderType, OrderStatus, CurrencyNo, TotalAmount, TotalVAT, TotalGross, TotalDelivery) VALUES
  (5001, 10001, 'Nordic Tools AS', '2024-02-01 09:00:00', 1, 1, 1, 342, 85.5, 427.5, 0);
INSERT INTO CustomerOrderLine (OrderNo, LineNo, ArticleNo, Name, Quantity, Price, DiscountI, DiscountII, VatPer) VALUES
  (5001, 1, 'H-100', 'Snekkerhammer 500 g', 2, 200, 10, 5, 25);
INSERT INTO CustomerOrderCopy (OrderNo, CustomerNo, CustomerName, OrderDate, OrderType, OrderStatus, CurrencyNo, TotalAmount, TotalVAT, TotalGross, TotalDelivery) VALUES
  (4001, 10001, 'Nordic Tools AS', '2023-11-01 09:00:00', 1, 9, 1, 1600, 400, 2000, 2000);
INSERT INTO CustomerOrderLineCopy (OrderNo, LineNo, ArticleNo, Name, Quantity, Price, VatPer, DeliveredQuantity) VALUES
  (4001, 1, 'D-200', 'Drill 18 V', 1, 1600, 25, 1);

CREATE TABLE DocumentLink (DocumentLinkNo INT NOT NULL PRIMARY KEY, ArticleNo VARCHAR(30), CustomerNo INT, Name VARCHAR(100), Path VARCHAR(260));
INSERT INTO DocumentLink VALUES (1, 'D-200', NULL, 'DS-D-200 datablad', '/tmp/globaldemo-docs/ds-d-200.pdf'),
  (2, 'D-200', NULL, 'MAN-D-200 brukerveiledning', '/tmp/globaldemo-docs/man-d-200.pdf'),
  (3, 'H-100', NULL, 'DS-H-100 datablad', '/tmp/globaldemo-docs/ds-h-100.pdf');
