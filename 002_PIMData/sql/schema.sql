-- MariaDB tables of the PIM object model (002_PIMData/src/PIM/Objects).
-- Table and column names are those of the [TableName]/[Mappable] mapping (case-sensitive).

CREATE TABLE `User` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `Username` VARCHAR(255),
    `Passwort` VARCHAR(255),
    `PasswordSalt` VARCHAR(255),
    `UserRole` INT NOT NULL DEFAULT 0,
    `EditorAccessFlags` INT NOT NULL DEFAULT 0,
    `IsActive` TINYINT(1) NOT NULL DEFAULT 1,
    `LimitSupplierAccess` INT NOT NULL DEFAULT 0,
    `EMail` VARCHAR(255),
    `Verband` VARCHAR(255),
    `Platform` VARCHAR(255),
    `CompanyName` VARCHAR(255),
    `CEOName` VARCHAR(255),
    `Address` VARCHAR(255),
    `PostCode` VARCHAR(255),
    `MaxAnfragen` INT,
    `Info` TEXT,
    `MaxImageSize` INT NOT NULL DEFAULT 0,
    `ImageWatermark` TINYINT(1) NOT NULL DEFAULT 0,
    `DisableAnreicherung` TINYINT(1) NOT NULL DEFAULT 0,
    `AddedAt` DATETIME,
    `AddedBy` BIGINT,
    `ChangedAt` DATETIME,
    `ChangedBy` BIGINT,
    UNIQUE KEY `UX_User_Username` (`Username`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Lieferant` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `Description` VARCHAR(255),
    `ShortCutIM32` VARCHAR(255),
    `ShortCutIM64` VARCHAR(255),
    `Freigegeben` TINYINT(1) NOT NULL DEFAULT 0,
    `AktivGepflegt` TINYINT(1) NOT NULL DEFAULT 0,
    `LastProductUpdate` DATETIME,
    `AddedAt` DATETIME,
    `AddedBy` BIGINT,
    `ChangedAt` DATETIME,
    `ChangedBy` BIGINT
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `UserLieferantenEinschraenkung` (
    `IDUser` BIGINT NOT NULL DEFAULT 0,
    `IDLieferant` BIGINT NOT NULL DEFAULT 0,
    PRIMARY KEY (`IDUser`, `IDLieferant`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `StringSet` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `PIMString` (
    `IDStringSet` BIGINT NOT NULL DEFAULT 0,
    `IDLand` BIGINT NOT NULL DEFAULT 0,
    `Value` TEXT,
    PRIMARY KEY (`IDStringSet`, `IDLand`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `MerkmalType` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `StringSetID` BIGINT NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Artikel` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `LieferantID` BIGINT NOT NULL DEFAULT 0,
    `Name` VARCHAR(255),
    `Zusatztext` VARCHAR(255),
    `Artikelkennung` VARCHAR(255),
    `AlternativName` VARCHAR(255),
    `EK` INT NOT NULL DEFAULT 0,
    `VK` INT NOT NULL DEFAULT 0,
    `Hoehe` INT,
    `Breite` INT,
    `Tiefe` INT,
    `Tiefe2` INT,
    `Gewicht` DOUBLE,
    `Volumen` DOUBLE,
    `Volumen2` DOUBLE,
    `Abmessungen` VARCHAR(255),
    `GroesseLaptopFach` VARCHAR(255),
    `Garantie` INT,
    `Gender` INT NOT NULL DEFAULT 0,
    `Herstellungsland` VARCHAR(255),
    `Zolltarifnummer` VARCHAR(255),
    `Materialien` TEXT,
    `Gesperrt` TINYINT(1) NOT NULL DEFAULT 0,
    `BeschreibungStringID` BIGINT NOT NULL DEFAULT 0,
    `PflegeStringID` BIGINT,
    `Rating` INT,
    `MaxRating` INT,
    `AddedAt` DATETIME,
    `AddedBy` BIGINT,
    `ChangedAt` DATETIME,
    `ChangedBy` BIGINT,
    KEY `IX_Artikel_LieferantID` (`LieferantID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ArtikelVariation` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `IDArtikel` BIGINT NOT NULL DEFAULT 0,
    `GTIN` BIGINT,
    `SKU` VARCHAR(255),
    `SKU2` VARCHAR(255),
    `Lieferantfarbe` VARCHAR(255),
    `Variationstext1` VARCHAR(255),
    `Variationstext2` VARCHAR(255),
    `Variationskennung` VARCHAR(255),
    `Gesperrt` TINYINT(1) NOT NULL DEFAULT 0,
    `Auslaufdatum` DATETIME,
    `Rating` INT,
    `MaxRating` INT,
    `AddedAt` DATETIME,
    `AddedBy` BIGINT,
    `ChangedAt` DATETIME,
    `ChangedBy` BIGINT,
    KEY `IX_ArtikelVariation_IDArtikel` (`IDArtikel`),
    KEY `IX_ArtikelVariation_GTIN` (`GTIN`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `VariationPicture` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `ForeignKey` BIGINT NOT NULL DEFAULT 0,
    `Name` VARCHAR(255),
    `Index` INT NOT NULL DEFAULT 0,
    `IstHauptbild` TINYINT(1) NOT NULL DEFAULT 0,
    `Type` INT,
    `DataSteam` LONGBLOB,
    `IsEnabled` TINYINT(1) NOT NULL DEFAULT 1,
    `GTINBildGTIN` BIGINT,
    `AddedAt` DATETIME,
    `AddedBy` BIGINT,
    `ChangedAt` DATETIME,
    `ChangedBy` BIGINT,
    KEY `IX_VariationPicture_ForeignKey` (`ForeignKey`),
    KEY `IX_VariationPicture_GTINBildGTIN` (`GTINBildGTIN`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Land` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `Alpha2Code` VARCHAR(2),
    `Alpha3Code` VARCHAR(3),
    `Bezeichnung` VARCHAR(255)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Merkmal` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `MerkmalTypeID` BIGINT NOT NULL DEFAULT 0,
    `StringSetID` BIGINT NOT NULL DEFAULT 0,
    `ShortCutIM32` VARCHAR(32),
    `ShortCutIM64` VARCHAR(64),
    `NonLocalizedName` VARCHAR(255),
    `BTECode` VARCHAR(255),
    `ModeCode` VARCHAR(255),
    `EASCode` VARCHAR(255),
    `DTBCode` VARCHAR(255),
    `FEDASCode` VARCHAR(255),
    `Colors` VARCHAR(255),
    `DataType` INT,
    `Data` BLOB,
    `AddedAt` DATETIME,
    `AddedBy` BIGINT,
    `ChangedAt` DATETIME,
    `ChangedBy` BIGINT,
    KEY `IX_Merkmal_MerkmalTypeID` (`MerkmalTypeID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Verkaufer` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `Bezeichnung` VARCHAR(255)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `GLN` (
    `ID` BIGINT PRIMARY KEY,
    `LabelName` VARCHAR(255),
    `LieferantID` BIGINT,
    `VerkauferID` BIGINT,
    KEY `IX_GLN_LieferantID` (`LieferantID`),
    KEY `IX_GLN_VerkauferID` (`VerkauferID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Lieferantenkontakt` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `LieferantID` BIGINT NOT NULL DEFAULT 0,
    `Kategorie` INT NOT NULL DEFAULT 0,
    KEY `IX_Lieferantenkontakt_LieferantID` (`LieferantID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ArtikelMerkmal` (
    `ForeignKey` BIGINT NOT NULL,
    `MerkmalID` BIGINT NOT NULL,
    PRIMARY KEY (`ForeignKey`, `MerkmalID`),
    KEY `IX_ArtikelMerkmal_MerkmalID` (`MerkmalID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `VariationsMerkmal` (
    `ForeignKey` BIGINT NOT NULL,
    `MerkmalID` BIGINT NOT NULL,
    PRIMARY KEY (`ForeignKey`, `MerkmalID`),
    KEY `IX_VariationsMerkmal_MerkmalID` (`MerkmalID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `DocumentType` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `LieferantenLogoPic` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `ForeignKey` BIGINT NOT NULL DEFAULT 0,
    `Name` VARCHAR(255),
    `Index` INT NOT NULL DEFAULT 0,
    `IstHauptbild` TINYINT(1) NOT NULL DEFAULT 0,
    `Type` INT,
    `DataSteam` LONGBLOB,
    `AddedAt` DATETIME,
    `AddedBy` BIGINT,
    `ChangedAt` DATETIME,
    `ChangedBy` BIGINT,
    KEY `IX_LieferantenLogoPic_ForeignKey` (`ForeignKey`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Lieferantenserien` (
    `LieferantID` BIGINT NOT NULL,
    `MerkmalID` BIGINT NOT NULL,
    PRIMARY KEY (`LieferantID`, `MerkmalID`),
    KEY `IX_Lieferantenserien_MerkmalID` (`MerkmalID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Document` (
    `ID` INT AUTO_INCREMENT PRIMARY KEY,
    `Bezeichnung` VARCHAR(255),
    `DataSteam` LONGBLOB,
    `DokumentType` BIGINT,
    `FileExtension` VARCHAR(32),
    `FileSize` INT NOT NULL DEFAULT 0,
    `Lieferant` BIGINT NOT NULL DEFAULT 0,
    KEY `IX_Document_Lieferant` (`Lieferant`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `FTPImageTracker` (
    `VariationPictureID` BIGINT NOT NULL PRIMARY KEY,
    `UserID` BIGINT,
    `DateTimeUploaded` DATETIME,
    `DateTimeLastCheck` DATETIME,
    `LastErrorMessage` TEXT
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `CalcTransfer` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `Count` INT NOT NULL DEFAULT 0,
    `Date` DATETIME NOT NULL,
    `UserID` BIGINT NOT NULL,
    KEY `IX_CalcTransfer_UserID` (`UserID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `VerkauferFile` (
    `idVerkauferFile` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `Filename` VARCHAR(255) NOT NULL,
    `NumberOfRows` BIGINT,
    UNIQUE KEY `UX_VerkauferFile_Filename` (`Filename`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `VerkauferFileRow` (
    `idVerkauferFile` BIGINT NOT NULL,
    `GTIN` BIGINT NOT NULL,
    `LineNumber` INT NOT NULL,
    `ArtikelName` VARCHAR(64),
    `Zusatztext` VARCHAR(64),
    `Lieferantenfarbe` VARCHAR(45),
    `MM1KT` VARCHAR(8), `MM1LT` VARCHAR(32),
    `MM2KT` VARCHAR(8), `MM2LT` VARCHAR(32),
    `MM3KT` VARCHAR(8), `MM3LT` VARCHAR(32),
    `MM4KT` VARCHAR(8), `MM4LT` VARCHAR(32),
    `MM5KT` VARCHAR(8), `MM5LT` VARCHAR(32),
    `MM6KT` VARCHAR(8), `MM6LT` VARCHAR(32),
    `MM7KT` VARCHAR(8), `MM7LT` VARCHAR(32),
    `MM8KT` VARCHAR(8), `MM8LT` VARCHAR(32),
    `MM9KT` VARCHAR(8), `MM9LT` VARCHAR(32),
    PRIMARY KEY (`idVerkauferFile`, `GTIN`, `LineNumber`),
    KEY `IX_VerkauferFileRow_GTIN` (`GTIN`),
    CONSTRAINT `FK_VerkauferFileRow_VerkauferFile` FOREIGN KEY (`idVerkauferFile`) REFERENCES `VerkauferFile` (`idVerkauferFile`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `AnreicherungResult` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `Date` DATETIME NOT NULL,
    `FormatName` VARCHAR(255),
    `UserID` BIGINT NOT NULL,
    KEY `IX_AnreicherungResult_UserID` (`UserID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `AnreicherungVariationsResult` (
    `AnreicherungID` BIGINT NOT NULL,
    `ArtikelVariationID` BIGINT NOT NULL,
    `ResultFlags` INT NOT NULL DEFAULT 0,
    PRIMARY KEY (`AnreicherungID`, `ArtikelVariationID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `AnreicherungFehlendeGTINDaten` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `Daten` TEXT
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `AnreicherungFehlendeGTIN` (
    `AnreicherungID` BIGINT NOT NULL,
    `GTIN` BIGINT NOT NULL,
    `Daten` TEXT,
    `AnreicherungFehlendeGTINData` BIGINT,
    PRIMARY KEY (`AnreicherungID`, `GTIN`),
    KEY `IX_AnreicherungFehlendeGTIN_GTIN` (`GTIN`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `AnreicherungEndpoint` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `Designation` VARCHAR(255),
    `Type` INT NOT NULL DEFAULT 0,
    `Server` VARCHAR(255),
    `Path` VARCHAR(255),
    `User` VARCHAR(255),
    `Password` VARCHAR(255)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `AnreicherungConfig` (
    `ID` BIGINT AUTO_INCREMENT PRIMARY KEY,
    `UserID` BIGINT NOT NULL,
    `Token` VARCHAR(255) NOT NULL,
    `Beschreibung` VARCHAR(255),
    `FileName` VARCHAR(1024),
    `InputFormat` VARCHAR(255),
    `InputHasHeader` TINYINT(1) NOT NULL DEFAULT 0,
    `InputIsEnriched` TINYINT(1) NOT NULL DEFAULT 0,
    `ImageFileNameFormat` VARCHAR(255),
    `OutputFormat` INT NOT NULL DEFAULT 0,
    `OutputRemoveDuplicates` TINYINT(1) NOT NULL DEFAULT 0,
    `OutputRemoveWithoutPicture` TINYINT(1) NOT NULL DEFAULT 0,
    `ImageEndpointID` BIGINT,
    `OutputEndpointID` BIGINT,
    UNIQUE KEY `UX_AnreicherungConfig_Token` (`Token`),
    KEY `IX_AnreicherungConfig_UserID` (`UserID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
