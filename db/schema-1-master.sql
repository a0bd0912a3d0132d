-- Master data of the SG module (T-SQL). Batches are separated by GO lines.
-- abaseapart, abaunit and abgcountry are joined by other areas' selects that name ctno, ftno, oseqno,
-- partno and sortno unqualified: none of these three tables may have such a column.

-- Parts (sea part number = the customs part number), written by Vasgpd.
CREATE TABLE abaseapart (
    seapartno nvarchar(40) NOT NULL PRIMARY KEY,
    g_type nvarchar(20) NULL,
    g_code nvarchar(40) NULL,
    parents_no nvarchar(40) NULL,
    level_l nvarchar(10) NULL,
    g_code_t nvarchar(20) NULL,
    seapartdesc nvarchar(200) NULL,
    eseapartdesc nvarchar(200) NULL,
    sizes nvarchar(200) NULL,
    seaunit nvarchar(10) NULL,
    unit1 nvarchar(10) NULL,
    unit1rate float NULL DEFAULT 0,
    unit2 nvarchar(10) NULL,
    unit2rate float NULL DEFAULT 0,
    packunit nvarchar(10) NULL,
    packunitrate float NULL DEFAULT 0,
    weight float NULL DEFAULT 0,
    seaprice float NULL DEFAULT 0,
    seacurcode nvarchar(10) NULL,
    countryno nvarchar(10) NULL,
    seatax float NULL DEFAULT 0,
    remark1 nvarchar(200) NULL,
    remark2 nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
-- Units and countries: read only here, kept by other modules.
CREATE TABLE abaunit (
    unitno nvarchar(10) NOT NULL PRIMARY KEY,
    unitdesc nvarchar(50) NULL
)
CREATE TABLE abgcountry (
    countryno nvarchar(10) NOT NULL PRIMARY KEY,
    countrydesc nvarchar(100) NULL
)
GO

-- A part with the descriptions of its customs unit and its country.
CREATE VIEW asgpd_v AS
SELECT a.*, c.unitdesc AS seaunitdesc, d.countrydesc AS countrydesc
FROM abaseapart a
LEFT OUTER JOIN abaunit c ON a.seaunit = c.unitno
LEFT OUTER JOIN abgcountry d ON a.countryno = d.countryno
GO

-- Districts (Verpdistrict).
CREATE TABLE abgdistrict (
    distno nvarchar(20) NOT NULL PRIMARY KEY,
    distdesc nvarchar(200) NULL,
    disttpno nvarchar(20) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
GO

CREATE VIEW asgdistrict_v AS
SELECT a.* FROM abgdistrict a
GO

-- Licence documents (Verplidocu).
CREATE TABLE abglicensedocu (
    lidocuno nvarchar(20) NOT NULL PRIMARY KEY,
    lidocudesc nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)

-- Equipment (Vasgequip). The client calls the currency code currno; the column is curno.
CREATE TABLE abgequipment (
    eqno nvarchar(30) NOT NULL PRIMARY KEY,
    eqid nvarchar(30) NULL,
    hsno nvarchar(20) NULL,
    eqdesc nvarchar(200) NULL,
    sizes nvarchar(200) NULL,
    price float NULL DEFAULT 0,
    unitno nvarchar(10) NULL,
    curno nvarchar(10) NULL,
    unitno1 nvarchar(10) NULL,
    unitno2 nvarchar(10) NULL,
    netweight float NULL DEFAULT 0,
    GrossWeight float NULL DEFAULT 0,
    USEDTO nvarchar(200) NULL,
    limitedyr nvarchar(10) NULL,
    limitedcon nvarchar(200) NULL,
    countryno nvarchar(10) NULL,
    reqtax float NULL DEFAULT 0,
    ietax float NULL DEFAULT 0,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
GO

-- Equipment with currno (what the client reads and posts back) and the descriptions of its units
-- and country.
CREATE VIEW asgequip_v AS
SELECT a.*, a.curno AS currno, c.unitdesc AS unitdesc, c1.unitdesc AS unitdesc1, c2.unitdesc AS unitdesc2,
       d.countrydesc AS countrydesc
FROM abgequipment a
LEFT OUTER JOIN abaunit c ON a.unitno = c.unitno
LEFT OUTER JOIN abaunit c1 ON a.unitno1 = c1.unitno
LEFT OUTER JOIN abaunit c2 ON a.unitno2 = c2.unitno
LEFT OUTER JOIN abgcountry d ON a.countryno = d.countryno
GO

-- Bills of material (Vasgbomxml): a head per part and its component lines (cpartno).
CREATE TABLE asgbomh (
    partno nvarchar(40) NOT NULL PRIMARY KEY,
    remark nvarchar(200) NULL,
    totprice float NOT NULL DEFAULT 0,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
CREATE TABLE asgbomi (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    partno nvarchar(40) NOT NULL,
    compid nvarchar(20) NULL,
    sortno int NOT NULL DEFAULT 0,
    cpartno nvarchar(40) NULL,
    sqty float NOT NULL DEFAULT 0,
    srate float NOT NULL DEFAULT 0,
    qty float NOT NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NOT NULL DEFAULT 0,
    remark nvarchar(200) NULL
)
GO

-- A BOM head with its part's description, unit and unit description.
CREATE VIEW asgbomlist_v AS
SELECT a.*, b.seapartdesc AS partdesc, b.seaunit AS seaunit, c.unitdesc AS unitdesc
FROM asgbomh a
LEFT OUTER JOIN abaseapart b ON a.partno = b.seapartno
LEFT OUTER JOIN abaunit c ON b.seaunit = c.unitno
GO
