-- Stand-in for the Business ERP's databases (the company database F0001 and the vbsys and Catalog
-- databases), which come with the ERP and can't be had here. MariaDB SQL, run straight on the
-- MariaDB under stubs/SqlServer (see seed.sh); the Business adapter (044) reaches it through the
-- SQL Server stand-in. It holds just the tables, columns, function and procedure the adapter's
-- queries (Config/business.4.60.database.model.config) use, with a few rows. Re-running it starts over.
SET NAMES utf8mb4;
SET SESSION sql_mode = 'MSSQL,NO_BACKSLASH_ESCAPES';
DROP DATABASE IF EXISTS F0001;
DROP DATABASE IF EXISTS vbsys;
DROP DATABASE IF EXISTS Catalog;
CREATE DATABASE F0001;
CREATE DATABASE vbsys;
CREATE DATABASE Catalog;

-- The companies of the installation, and the accounts of the ERP's services.
CREATE TABLE vbsys.Frm (FrmNo INT NOT NULL PRIMARY KEY, Nm VARCHAR(80) NOT NULL DEFAULT '');
INSERT INTO vbsys.Frm VALUES (1, 'Nordvik Engros AS');
CREATE TABLE Catalog.SvcAcc (nm VARCHAR(40) NOT NULL PRIMARY KEY, passw VARCHAR(200) NOT NULL DEFAULT '');
INSERT INTO Catalog.SvcAcc VALUES ('admin', '');

USE F0001;

-- Version date of the data model: 20120615 is version 5.30.
CREATE TABLE Mst (PK INT NOT NULL PRIMARY KEY, MDt INT NOT NULL);
INSERT INTO Mst VALUES (1, 20120615);

-- Credit control flags: 1/2 credit denied, 8/16 credit limit, 64/128 overdue invoices.
CREATE TABLE FrmData (PK INT NOT NULL PRIMARY KEY, CrCtrl INT NOT NULL DEFAULT 0);
INSERT INTO FrmData VALUES (1, 1 + 16 + 64);

CREATE TABLE Ctry (CtryNo INT NOT NULL PRIMARY KEY, ISO VARCHAR(3) NOT NULL DEFAULT '', Lang INT NOT NULL DEFAULT 0, Nm VARCHAR(40) NOT NULL DEFAULT '');
INSERT INTO Ctry VALUES (47, 'NO', 47, 'Norge'), (46, 'SE', 46, 'Sverige'), (45, 'DK', 0, 'Danmark'),
  (44, 'GB', 44, 'Storbritannia'), (1, 'US', 44, 'USA');

CREATE TABLE Cur (CurNo INT NOT NULL PRIMARY KEY, ISO VARCHAR(3) NOT NULL DEFAULT '', Nm VARCHAR(40) NOT NULL DEFAULT '',
  TrAm1 DECIMAL(18,4) NOT NULL DEFAULT 0, TrAm2 DECIMAL(18,4) NOT NULL DEFAULT 0, TrAm3 DECIMAL(18,4) NOT NULL DEFAULT 0,
  TrLmt1 DECIMAL(18,4) NOT NULL DEFAULT 0, TrLmt2 DECIMAL(18,4) NOT NULL DEFAULT 0, TrLmt3 DECIMAL(18,4) NOT NULL DEFAULT 0);
INSERT INTO Cur VALUES (1, 'NOK', 'Norske kroner', 0.5, 1, 0, 100, 1000, 0), (2, 'EUR', 'Euro', 0.01, 0, 0, 0, 0, 0);

-- Texts: TxtTp 7 product group names, 181 import profiles.
CREATE TABLE Txt (Lang SMALLINT NOT NULL, TxtTp INT NOT NULL, TxtNo INT NOT NULL, Txt VARCHAR(80) NOT NULL DEFAULT '',
  ChUsr VARCHAR(20) NOT NULL DEFAULT '', PRIMARY KEY (Lang, TxtTp, TxtNo));
INSERT INTO Txt VALUES (47, 7, 10, 'Verktøy', ''), (44, 7, 10, 'Tools', ''), (47, 7, 20, 'Skruer', ''),
  (-32768, 181, 1, 'Nettbutikk', 'evvilix'), (-32768, 181, 2, 'Forhandlere', 'sys');

CREATE TABLE PrCat (PrCatNo INT NOT NULL PRIMARY KEY, Descr VARCHAR(60) NOT NULL DEFAULT '', SupPrCat INT NOT NULL DEFAULT 0,
  PictFNm VARCHAR(200) NOT NULL DEFAULT '', NoteNm VARCHAR(200) NOT NULL DEFAULT '');
INSERT INTO PrCat VALUES (10, 'Verktøy', 0, 'C:\Business\F0001\Pict\F0001\tools.jpg', 'C:\Business\F0001\Notes\tools.txt'),
  (20, 'Skruer', 10, '', '');

-- ProdPro bit 1: sold on the web. ProdTp 3: freight.
CREATE TABLE Prod (ProdNo VARCHAR(20) NOT NULL PRIMARY KEY, Descr VARCHAR(60) NOT NULL DEFAULT '', ProdPro INT NOT NULL DEFAULT 0,
  ProdTp INT NOT NULL DEFAULT 1, PrCatNo INT NOT NULL DEFAULT 0, PrCatNo2 INT NOT NULL DEFAULT 0, PrCatNo3 INT NOT NULL DEFAULT 0,
  PrCatNo4 INT NOT NULL DEFAULT 0, PrCatNo5 INT NOT NULL DEFAULT 0, PrCatNo6 INT NOT NULL DEFAULT 0,
  NoteNm VARCHAR(200) NOT NULL DEFAULT '', PictNo VARCHAR(200) NOT NULL DEFAULT '', SalePr DECIMAL(18,4) NOT NULL DEFAULT 0,
  CurNo INT NOT NULL DEFAULT 1, VatRt DECIMAL(9,4) NOT NULL DEFAULT 25, ProdPrG3 INT NOT NULL DEFAULT 0, EanItmNo VARCHAR(20) NOT NULL DEFAULT '',
  StSaleUn INT NOT NULL DEFAULT 0);
INSERT INTO Prod VALUES
  ('HAM100', 'Hammer 500 g', 1, 1, 10, 0, 0, 0, 0, 0, 'C:\Business\F0001\Notes\HAM100.txt', 'C:\Business\Pict\F0001\HAM100.jpg', 200, 1, 25, 0, '7038010012345', 0),
  ('SKR200', 'Skrue 4x40 eske', 1, 1, 10, 20, 0, 0, 0, 0, '', 'SKR200.jpg', 80, 1, 25, 3, '', 5),
  ('SAG300', 'Sag japansk', 1, 1, 10, 0, 0, 0, 0, 0, '', '', 450, 1, 25, 0, '', 0),
  ('LAGER1', 'Hammer 300 g (ikke web)', 0, 1, 10, 0, 0, 0, 0, 0, '', '', 150, 1, 25, 0, '', 0),
  ('FRAKT', 'Frakt pakke', 1, 3, 0, 0, 0, 0, 0, 0, '', '', 99, 1, 25, 0, '', 0);

-- The units a product is counted in (Un), each with its name and how many stock units it holds (StUnRt);
-- the product's standard sale unit is Prod.StSaleUn.
CREATE TABLE Unit (ProdNo VARCHAR(20) NOT NULL, Un INT NOT NULL, Descr VARCHAR(40) NOT NULL DEFAULT '',
  StUnRt DECIMAL(18,4) NOT NULL DEFAULT 1, PRIMARY KEY (ProdNo, Un));
INSERT INTO Unit VALUES ('SKR200', 1, 'Stk', 1), ('SKR200', 5, 'Eske', 100);

CREATE TABLE ProdLang (ProdNo VARCHAR(20) NOT NULL, Lang INT NOT NULL, Descr VARCHAR(60) NOT NULL DEFAULT '', PRIMARY KEY (ProdNo, Lang));
INSERT INTO ProdLang VALUES ('HAM100', 44, 'Hammer 500 g (English)'), ('SAG300', 44, 'Japanese saw');

-- Add-on articles of a product; CtryNo 0: every country.
CREATE TABLE ProdAdd (ProdNo VARCHAR(20) NOT NULL, AddProdNo VARCHAR(20) NOT NULL, CtryNo INT NOT NULL DEFAULT 0, PRIMARY KEY (ProdNo, AddProdNo, CtryNo));
INSERT INTO ProdAdd VALUES ('HAM100', 'SKR200', 0), ('HAM100', 'SAG300', 46);

CREATE TABLE DelAlt (ProdNo VARCHAR(20) NOT NULL PRIMARY KEY, AdmTm INT NOT NULL DEFAULT 0, DelTm INT NOT NULL DEFAULT 0, TanspTm INT NOT NULL DEFAULT 0);
INSERT INTO DelAlt VALUES ('HAM100', 1, 2, 3);

-- Stock per product and warehouse (StcNo).
CREATE TABLE StcBal (ProdNo VARCHAR(20) NOT NULL, StcNo INT NOT NULL, Bal DECIMAL(18,4) NOT NULL DEFAULT 0, StcOut DECIMAL(18,4) NOT NULL DEFAULT 0,
  Resv DECIMAL(18,4) NOT NULL DEFAULT 0, CustOrd DECIMAL(18,4) NOT NULL DEFAULT 0, InWrk DECIMAL(18,4) NOT NULL DEFAULT 0,
  OnStop DECIMAL(18,4) NOT NULL DEFAULT 0, Offer DECIMAL(18,4) NOT NULL DEFAULT 0, PurOrd DECIMAL(18,4) NOT NULL DEFAULT 0,
  PurOrdKo DECIMAL(18,4) NOT NULL DEFAULT 0, PRIMARY KEY (ProdNo, StcNo));
INSERT INTO StcBal VALUES ('HAM100', 1, 50, -5, 2, 10, 1, 1, 3, 20, 5), ('HAM100', 2, 100, 0, 0, 0, 0, 0, 0, 0, 0);

-- Price agreements: per product and customer (Lim..Lim6 quantity steps with SalePr2..SalePr7),
-- per customer for all products (ProdNo ''), and bonus prices per price group 3 (ProdPrG3 > 0).
CREATE TABLE PrDcMat (Ln INT NOT NULL PRIMARY KEY, ProdNo VARCHAR(20) NOT NULL DEFAULT '', CustNo INT NOT NULL DEFAULT 0,
  ProdPrG3 INT NOT NULL DEFAULT 0, Cur VARCHAR(3) NOT NULL DEFAULT '', FrDt INT NOT NULL DEFAULT 0, ToDt INT NOT NULL DEFAULT 0,
  SalePr DECIMAL(18,4) NOT NULL DEFAULT 0, Lim DECIMAL(18,4) NOT NULL DEFAULT 0, Lim2 DECIMAL(18,4) NOT NULL DEFAULT 0,
  Lim3 DECIMAL(18,4) NOT NULL DEFAULT 0, Lim4 DECIMAL(18,4) NOT NULL DEFAULT 0, Lim5 DECIMAL(18,4) NOT NULL DEFAULT 0,
  Lim6 DECIMAL(18,4) NOT NULL DEFAULT 0, SalePr2 DECIMAL(18,4) NOT NULL DEFAULT 0, SalePr3 DECIMAL(18,4) NOT NULL DEFAULT 0,
  SalePr4 DECIMAL(18,4) NOT NULL DEFAULT 0, SalePr5 DECIMAL(18,4) NOT NULL DEFAULT 0, SalePr6 DECIMAL(18,4) NOT NULL DEFAULT 0,
  SalePr7 DECIMAL(18,4) NOT NULL DEFAULT 0);
INSERT INTO PrDcMat (Ln, ProdNo, CustNo, FrDt, ToDt, SalePr, Lim, SalePr2, Lim2, SalePr3) VALUES (1, 'HAM100', 10001, 20000101, 0, 180, 10, 170, 50, 160);
INSERT INTO PrDcMat (Ln, ProdNo, CustNo, FrDt, ToDt, SalePr, Lim) VALUES (2, '', 10002, 20000101, 0, 0, 5);
INSERT INTO PrDcMat (Ln, ProdNo, CustNo, ProdPrG3, Cur, SalePr, Lim) VALUES (3, 'SKR200', 0, 3, 'NOK', 70, 0), (4, '', 0, 3, '', 75, 0);

-- Customers (CustNo > 0) and contacts (LiaAct: the customer's actor number). Dc1P: customer discount.
CREATE TABLE Actor (ActNo INT NOT NULL PRIMARY KEY, CustNo INT NOT NULL DEFAULT 0, LiaAct INT NOT NULL DEFAULT 0,
  Nm VARCHAR(80) NOT NULL DEFAULT '', Ad1 VARCHAR(80) NOT NULL DEFAULT '', Ad2 VARCHAR(80) NOT NULL DEFAULT '',
  Ad3 VARCHAR(80) NOT NULL DEFAULT '', Ad4 VARCHAR(80) NOT NULL DEFAULT '', PNo VARCHAR(12) NOT NULL DEFAULT '',
  PArea VARCHAR(40) NOT NULL DEFAULT '', Ctry INT NOT NULL DEFAULT 0, Lang INT NOT NULL DEFAULT 0,
  Phone VARCHAR(25) NOT NULL DEFAULT '', MobPh VARCHAR(25) NOT NULL DEFAULT '', MailAd VARCHAR(80) NOT NULL DEFAULT '',
  ExtExpGr INT NOT NULL DEFAULT 0, InvoCust INT NOT NULL DEFAULT 0, DelToAct INT NOT NULL DEFAULT 0,
  Dc1P DECIMAL(9,4) NOT NULL DEFAULT 0, CrLim DECIMAL(18,4) NOT NULL DEFAULT 0, CrBlk INT NOT NULL DEFAULT 0,
  OrdBal DECIMAL(18,4) NOT NULL DEFAULT 0, AcBal DECIMAL(18,4) NOT NULL DEFAULT 0, LckSt TINYINT UNSIGNED NOT NULL DEFAULT 0,
  ChDt INT NOT NULL DEFAULT 0, ChTm INT NOT NULL DEFAULT 0, ChTmms INT NOT NULL DEFAULT 0, ChUsr VARCHAR(20) NOT NULL DEFAULT '',
  CreDt INT NOT NULL DEFAULT 0, CreUsr VARCHAR(20) NOT NULL DEFAULT '');
INSERT INTO Actor (ActNo, CustNo, LiaAct, Nm, Ad1, PNo, PArea, Ctry, Lang, Phone, MailAd, ExtExpGr, InvoCust, DelToAct, Dc1P, CrLim, CrBlk, OrdBal, AcBal, LckSt) VALUES
  (1001, 10001, 0, 'Byggmakker Nord AS', 'Storgata 1', '9008', 'Tromsø', 47, 47, '77000000', 'post@byggnord.no', 1, 0, 1003, 10, 50000, 0, 1200, 3400, 0),
  (1002, 10002, 0, 'Byggmakker Nord Filial', 'Sjøgata 5', '8006', 'Bodø', 47, 47, '75000000', 'bodo@byggnord.no', 0, 10001, 0, 0, 10000, 1, 0, 0, 0),
  (1003, 0, 1001, 'Kari Nordmann', 'Lagerveien 2', '9008', 'Tromsø', 47, 47, '90000000', 'kari@byggnord.no', 1, 0, 0, 0, 0, 0, 0, 0, 0),
  (1004, 10004, 0, 'Svensk Bygg AB', 'Kungsgatan 3', '11156', 'Stockholm', 46, 46, '0800000', 'info@svenskbygg.se', 0, 0, 0, 0, 0, 0, 0, 0, 1);

CREATE TABLE DelAd (ActNo INT NOT NULL, DelActNo INT NOT NULL, Nm VARCHAR(80) NOT NULL DEFAULT '', Ad1 VARCHAR(80) NOT NULL DEFAULT '',
  PNo VARCHAR(12) NOT NULL DEFAULT '', PArea VARCHAR(40) NOT NULL DEFAULT '', Ctry INT NOT NULL DEFAULT 0, Lang INT NOT NULL DEFAULT 0,
  PRIMARY KEY (ActNo, DelActNo));
INSERT INTO DelAd VALUES (1001, 1, 'Byggmakker Nord lager', 'Lagerveien 2', '9008', 'Tromsø', 47, 47), (1001, 2, 'Byggmakker Nord UK', '1 High St', 'E1 6AN', 'London', 44, 44);

-- Orders and their lines, and the document copies of invoiced orders.
CREATE TABLE Ord (OrdNo INT NOT NULL PRIMARY KEY, CustNo INT NOT NULL DEFAULT 0, OrdDt INT NOT NULL DEFAULT 0, Nm VARCHAR(80) NOT NULL DEFAULT '',
  DelNm VARCHAR(80) NOT NULL DEFAULT '', DelPArea VARCHAR(40) NOT NULL DEFAULT '', DelCtry INT NOT NULL DEFAULT 0,
  YrRef VARCHAR(50) NOT NULL DEFAULT '', CurNo INT NOT NULL DEFAULT 1, NOrdSum DECIMAL(18,4) NOT NULL DEFAULT 0,
  VatAm DECIMAL(18,4) NOT NULL DEFAULT 0, Gr INT NOT NULL DEFAULT 0);
INSERT INTO Ord VALUES (5001, 10001, 20240110, 'Byggmakker Nord AS', 'Byggmakker Nord lager', 'Tromsø', 47, 'Kari', 1, 1000, 250, 1),
  (5002, 10004, 20240112, 'Svensk Bygg AB', 'Svensk Bygg AB', 'Stockholm', 46, '', 1, 450, 112.5, 1);
CREATE TABLE OrdLn (OrdNo INT NOT NULL, LnNo INT NOT NULL, ProdNo VARCHAR(20) NOT NULL DEFAULT '', Descr VARCHAR(60) NOT NULL DEFAULT '',
  NoInvoAb DECIMAL(18,4) NOT NULL DEFAULT 0, Price DECIMAL(18,4) NOT NULL DEFAULT 0, VatRt DECIMAL(9,4) NOT NULL DEFAULT 0,
  TareL DECIMAL(18,4) NOT NULL DEFAULT 0, NWgtL DECIMAL(18,4) NOT NULL DEFAULT 0, NoFin DECIMAL(18,4) NOT NULL DEFAULT 0, PRIMARY KEY (OrdNo, LnNo));
INSERT INTO OrdLn VALUES (5001, 1, 'HAM100', 'Hammer 500 g', 4, 200, 25, 0.2, 2, 4), (5001, 2, 'SKR200', 'Skrue 4x40 eske', 2.5, 80, 25, 0, 1.5, 2.5);
CREATE TABLE OrdDoc (OrdNo INT NOT NULL PRIMARY KEY, CustNo INT NOT NULL DEFAULT 0, OrdDt INT NOT NULL DEFAULT 0, Nm VARCHAR(80) NOT NULL DEFAULT '',
  InvoNo INT NOT NULL DEFAULT 0, NOrdSum DECIMAL(18,4) NOT NULL DEFAULT 0, VatAm DECIMAL(18,4) NOT NULL DEFAULT 0);
INSERT INTO OrdDoc VALUES (4001, 10001, 20231201, 'Byggmakker Nord AS', 7001, 900, 225);
CREATE TABLE OrdLnDoc (OrdNo INT NOT NULL, LnNo INT NOT NULL, ProdNo VARCHAR(20) NOT NULL DEFAULT '', Descr VARCHAR(60) NOT NULL DEFAULT '',
  NoInvoAb DECIMAL(18,4) NOT NULL DEFAULT 0, Price DECIMAL(18,4) NOT NULL DEFAULT 0, VatRt DECIMAL(9,4) NOT NULL DEFAULT 0,
  VatAm DECIMAL(18,4) NOT NULL DEFAULT 0, TareL DECIMAL(18,4) NOT NULL DEFAULT 0, NWgtL DECIMAL(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (OrdNo, LnNo));
INSERT INTO OrdLnDoc VALUES (4001, 1, 'SAG300', 'Sag japansk', 2, 450, 25, 225, 0.1, 0.8);

-- Documents and the products they are linked to.
CREATE TABLE Doc (DocNo INT NOT NULL PRIMARY KEY, DocGr INT NOT NULL DEFAULT 0, Descr VARCHAR(80) NOT NULL DEFAULT '',
  VerNo INT NOT NULL DEFAULT 1, FileNm VARCHAR(250) NOT NULL DEFAULT '', Srt INT NOT NULL DEFAULT 0);
INSERT INTO Doc VALUES (1, 1, 'Datablad hammer', 1, '/tmp/business-erp-docs/ham100.pdf', 1), (2, 2, 'Intern kalkyle', 1, '/tmp/business-erp-docs/ham100-cost.pdf', 2),
  (3, 1, 'Brukerveiledning (mangler)', 1, '/tmp/business-erp-docs/missing.pdf', 3);
CREATE TABLE DocLnk (DocNo INT NOT NULL, ProdNo VARCHAR(20) NOT NULL, PRIMARY KEY (DocNo, ProdNo));
INSERT INTO DocLnk VALUES (1, 'HAM100'), (2, 'HAM100'), (3, 'HAM100');

DELIMITER //
-- A date stored as a number (yyyymmdd), with a time of day as a number (hhmm), as a date and time; 0 gives NULL.
CREATE FUNCTION GetDateO(p_Date INT, p_Time INT) RETURNS DATETIME DETERMINISTIC
BEGIN
  RETURN IF(p_Date = 0, NULL, STR_TO_DATE(CONCAT(p_Date, LPAD(p_Time, 4, '0')), '%Y%m%d%H%i'));
END //

-- The product's description in a language, or the given description when it has none.
CREATE FUNCTION GetProdDesc(p_ProdNo VARCHAR(20), p_Lang INT, p_Descr VARCHAR(60)) RETURNS VARCHAR(60) READS SQL DATA
BEGIN
  RETURN COALESCE((SELECT Descr FROM ProdLang WHERE ProdNo = p_ProdNo AND Lang = p_Lang), p_Descr);
END //

-- The units of a product as the web's unit support reads them, one <UT/> a unit (UnitInSales 1: the product's
-- sale unit; see the T-SQL of the same function in the adapter's model, which SetupConnection installs).
CREATE FUNCTION w_GetProdUnits(p_ProdNo VARCHAR(20), p_SaleUn INT) RETURNS TEXT READS SQL DATA
BEGIN
  RETURN (SELECT GROUP_CONCAT(CONCAT('<UT UnitTypeNo="', Un, '" Name="', REPLACE(REPLACE(REPLACE(REPLACE(Descr, '&', '&amp;'), '<', '&lt;'), '>', '&gt;'), '"', '&quot;'),
    '" Factor="', StUnRt, '" UnitInSales="', IF(Un = p_SaleUn, 1, 2), '"/>') ORDER BY Un SEPARATOR '') FROM Unit WHERE ProdNo = p_ProdNo);
END //

-- The price of a product for a customer and quantity (see the T-SQL of the same procedure in the
-- adapter's model, which SetupConnection installs): the customer's agreed price for the highest
-- quantity step reached, or the product's price, less the customer's discount. VAT as a factor.
CREATE PROCEDURE w_GetProductPrice(IN p_ProductId VARCHAR(20), IN p_CustomerId INT, IN p_SpecVersion INT,
  IN p_Quantity DECIMAL(18,4), IN p_PostNo VARCHAR(12),
  OUT p_ArticleCurrency VARCHAR(3), OUT p_ArticlePrice DECIMAL(18,4), OUT p_ArticleGrossPrice DECIMAL(18,4),
  OUT p_ArticleCustomerPrice DECIMAL(18,4), OUT p_ArticleCustomerGrossPrice DECIMAL(18,4),
  OUT p_ArticleDiscount1 DECIMAL(9,4), OUT p_ArticleDiscount2 DECIMAL(9,4), OUT p_ArticleDiscount3 DECIMAL(9,4),
  OUT p_ArticleDiscount4 DECIMAL(9,4), OUT p_ArticleDiscount5 DECIMAL(9,4), OUT p_ArticleVatPercent DECIMAL(9,4))
BEGIN
  DECLARE v_Price DECIMAL(18,4);
  DECLARE v_Vat DECIMAL(9,4);
  DECLARE v_Agreed DECIMAL(18,4);
  DECLARE v_Discount DECIMAL(9,4);
  SELECT Prod.SalePr, 1 + Prod.VatRt / 100, Cur.ISO INTO v_Price, v_Vat, p_ArticleCurrency
    FROM Prod LEFT JOIN Cur ON Cur.CurNo = Prod.CurNo WHERE Prod.ProdNo = p_ProductId;
  SELECT CASE WHEN p_Quantity >= Lim6 AND Lim6 > 0 THEN SalePr7 WHEN p_Quantity >= Lim5 AND Lim5 > 0 THEN SalePr6
              WHEN p_Quantity >= Lim4 AND Lim4 > 0 THEN SalePr5 WHEN p_Quantity >= Lim3 AND Lim3 > 0 THEN SalePr4
              WHEN p_Quantity >= Lim2 AND Lim2 > 0 THEN SalePr3 WHEN p_Quantity >= Lim AND Lim > 0 THEN SalePr2 ELSE SalePr END
    INTO v_Agreed FROM PrDcMat WHERE ProdNo = p_ProductId AND CustNo = p_CustomerId AND CustNo > 0 LIMIT 1;
  SELECT Dc1P INTO v_Discount FROM Actor WHERE CustNo = p_CustomerId AND CustNo > 0 LIMIT 1;
  SET v_Discount = COALESCE(v_Discount, 0);
  SET p_ArticlePrice = v_Price;
  SET p_ArticleGrossPrice = v_Price * v_Vat;
  SET p_ArticleCustomerPrice = COALESCE(v_Agreed, v_Price) * (1 - v_Discount / 100);
  SET p_ArticleCustomerGrossPrice = p_ArticleCustomerPrice * v_Vat;
  SET p_ArticleDiscount1 = v_Discount;
  SET p_ArticleDiscount2 = 0;
  SET p_ArticleDiscount3 = 0;
  SET p_ArticleDiscount4 = 0;
  SET p_ArticleDiscount5 = 0;
  SET p_ArticleVatPercent = v_Vat;
END //
DELIMITER ;
