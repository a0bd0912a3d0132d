-- Shipping, transfer, return, weighing-note and surplus carry-over documents (issue 7).
-- Loaded after schema.sql, schema-1-master.sql (abaseapart, abaunit, abgcountry) and
-- schema-2-contract.sql (asgppouth, asgppouti, asgpinh, asgpini).

-- Transfer document (funcno SG_REF_TRAN, Vasgtran): moves purchase-in lines out; its lines add their
-- qty to asgpini.sendqty when the document is done.
CREATE TABLE asgtranh (
    tranno nvarchar(30) NOT NULL PRIMARY KEY,
    ctno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    dodt datetime NULL,
    doby nvarchar(30) NULL,
    beianno nvarchar(50) NULL,
    duedt datetime NULL,
    transport nvarchar(50) NULL,
    transportdesc nvarchar(200) NULL,
    carryno nvarchar(50) NULL,
    tradeno nvarchar(50) NULL,
    taxrate float NULL DEFAULT 0,
    licno nvarchar(50) NULL,
    tranfrom nvarchar(100) NULL,
    tranto nvarchar(100) NULL,
    bargainno nvarchar(50) NULL,
    carriage float NULL DEFAULT 0,
    keepprice float NULL DEFAULT 0,
    incidentprice float NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    packtpno nvarchar(30) NULL,
    tweight float NULL DEFAULT 0,
    netweight float NULL DEFAULT 0,
    containerno nvarchar(50) NULL,
    note nvarchar(200) NULL,
    usage nvarchar(200) NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    curcode nvarchar(10) NULL,
    excrate float NULL DEFAULT 0,
    dook bit NOT NULL DEFAULT 0
)
CREATE TABLE asgtrani (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    tranno nvarchar(30) NOT NULL,
    ctno nvarchar(30) NULL,
    partno nvarchar(40) NULL,
    sortno int NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NULL DEFAULT 0,
    osum float NULL DEFAULT 0,
    taxrate float NULL DEFAULT 0,
    ocountry nvarchar(10) NULL,
    osortno int NULL
)

-- Return document (funcno SG_REF_BT, vasgback): same layout; its lines take their qty back from
-- asgpini.sendqty when the document is done.
CREATE TABLE asgbackh (
    backno nvarchar(30) NOT NULL PRIMARY KEY,
    ctno nvarchar(30) NULL,
    vendno nvarchar(30) NULL,
    dodt datetime NULL,
    doby nvarchar(30) NULL,
    beianno nvarchar(50) NULL,
    duedt datetime NULL,
    transport nvarchar(50) NULL,
    transportdesc nvarchar(200) NULL,
    carryno nvarchar(50) NULL,
    tradeno nvarchar(50) NULL,
    taxrate float NULL DEFAULT 0,
    licno nvarchar(50) NULL,
    tranfrom nvarchar(100) NULL,
    tranto nvarchar(100) NULL,
    bargainno nvarchar(50) NULL,
    carriage float NULL DEFAULT 0,
    keepprice float NULL DEFAULT 0,
    incidentprice float NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    packtpno nvarchar(30) NULL,
    tweight float NULL DEFAULT 0,
    netweight float NULL DEFAULT 0,
    containerno nvarchar(50) NULL,
    note nvarchar(200) NULL,
    usage nvarchar(200) NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    curcode nvarchar(10) NULL,
    excrate float NULL DEFAULT 0,
    dook bit NOT NULL DEFAULT 0
)
CREATE TABLE asgbacki (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    backno nvarchar(30) NOT NULL,
    ctno nvarchar(30) NULL,
    partno nvarchar(40) NULL,
    sortno int NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NULL DEFAULT 0,
    osum float NULL DEFAULT 0,
    taxrate float NULL DEFAULT 0,
    ocountry nvarchar(10) NULL,
    osortno int NULL
)
GO

-- Shipping order (funcno SG_REF_PO, Vasgout): its lines add their qty to the contract lines'
-- asgppouti.sendqty when the document is done.
CREATE TABLE asgouth (
    outno nvarchar(30) NOT NULL PRIMARY KEY,
    ctno nvarchar(30) NULL,
    custno nvarchar(30) NULL,
    dodt datetime NULL,
    doby nvarchar(30) NULL,
    beianno nvarchar(50) NULL,
    duedt datetime NULL,
    transport nvarchar(50) NULL,
    transportdesc nvarchar(200) NULL,
    carryno nvarchar(50) NULL,
    tradeno nvarchar(50) NULL,
    payment nvarchar(50) NULL,
    licno nvarchar(50) NULL,
    tranfrom nvarchar(100) NULL,
    tranto nvarchar(100) NULL,
    bargainno nvarchar(50) NULL,
    carriage float NULL DEFAULT 0,
    keepprice float NULL DEFAULT 0,
    incidentprice float NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    packtpno nvarchar(30) NULL,
    tweight float NULL DEFAULT 0,
    netweight float NULL DEFAULT 0,
    containerno nvarchar(50) NULL,
    note nvarchar(200) NULL,
    pdfactory nvarchar(100) NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    curcode nvarchar(10) NULL,
    excrate float NULL DEFAULT 0,
    dook bit NOT NULL DEFAULT 0
)
CREATE TABLE asgouti (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    outno nvarchar(30) NOT NULL,
    ctno nvarchar(30) NULL,
    partno nvarchar(40) NULL,
    sortno int NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NULL DEFAULT 0,
    osum float NULL DEFAULT 0,
    taxrate float NULL DEFAULT 0,
    tocountry nvarchar(10) NULL,
    osortno int NULL
)
GO

-- Weighing note to offset, outgoing (VasgoutFT) and incoming (VasgtranFT); funcno SG_REF_TRANFT.
-- The lines carry no unit: it comes from the part's customs unit.
CREATE TABLE asgOutfth (
    ftno nvarchar(30) NOT NULL PRIMARY KEY,
    custno nvarchar(30) NULL,
    dodt datetime NULL,
    doby nvarchar(30) NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    dook bit NOT NULL DEFAULT 0
)
CREATE TABLE asgOutfti (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    ftno nvarchar(30) NOT NULL,
    partno nvarchar(40) NULL,
    sortno int NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    oprice float NULL DEFAULT 0,
    remark nvarchar(200) NULL
)
CREATE TABLE asgtranfth (
    ftno nvarchar(30) NOT NULL PRIMARY KEY,
    vendno nvarchar(30) NULL,
    dodt datetime NULL,
    doby nvarchar(30) NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    dook bit NOT NULL DEFAULT 0
)
CREATE TABLE asgtranfti (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    ftno nvarchar(30) NOT NULL,
    partno nvarchar(40) NULL,
    sortno int NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    oprice float NULL DEFAULT 0,
    remark nvarchar(200) NULL
)
GO

-- Surplus carry-over (funcno SG_REF_CARRY, Vasgsurpluscarry). The head belongs to the contract that
-- gives its surplus (ctno of the first line). asgsurpluscarryi: the surplus lines taken out of that
-- contract's purchase-in lines (osortno = the purchase-in line's sortno). asgsurpluscarryii, under an
-- asgsurpluscarryi line (oseqno = its seqno as '{GUID}'): the receiving contracts' lines (osortno = the
-- receiving purchase-in line's sortno, inqty = the quantity that line takes in).
CREATE TABLE asgsurpluscarryh (
    scarryno nvarchar(30) NOT NULL PRIMARY KEY,
    dodt datetime NULL,
    doby nvarchar(30) NULL,
    remark nvarchar(200) NULL,
    ctno nvarchar(30) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    dook bit NOT NULL DEFAULT 0
)
CREATE TABLE asgsurpluscarryi (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    scarryno nvarchar(30) NOT NULL,
    ctno nvarchar(30) NULL,
    partno nvarchar(40) NULL,
    sortno int NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NULL DEFAULT 0,
    osum float NULL DEFAULT 0,
    taxrate float NULL DEFAULT 0,
    ocountry nvarchar(10) NULL,
    osortno int NULL
)
CREATE TABLE asgsurpluscarryii (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    oseqno nvarchar(40) NULL,
    scarryno nvarchar(30) NOT NULL,
    ctno nvarchar(30) NULL,
    partno nvarchar(40) NULL,
    sortno int NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NULL DEFAULT 0,
    osum float NULL DEFAULT 0,
    taxrate float NULL DEFAULT 0,
    ocountry nvarchar(10) NULL,
    osortno int NULL,
    inqty float NULL DEFAULT 0
)
-- Approval history of a carry-over (deleted with it).
CREATE TABLE asgsurpluscarryhist (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    scarryno nvarchar(30) NOT NULL,
    dotype nvarchar(30) NULL,
    doby nvarchar(30) NULL,
    dodt datetime NULL DEFAULT getdate(),
    remark nvarchar(200) NULL
)
GO

-- Views read by GetItem: heads as they are, lines with the part, unit and country descriptions.
CREATE VIEW asgtranhlist_v AS
SELECT a.* FROM asgtranh a
GO
CREATE VIEW asgtrani_v AS
SELECT a.*, b.seapartdesc AS partdesc, c.unitdesc AS unitdesc, d.countrydesc AS ocountrydesc
FROM asgtrani a
LEFT OUTER JOIN abaseapart b ON a.partno = b.seapartno
LEFT OUTER JOIN abaunit c ON a.unit = c.unitno
LEFT OUTER JOIN abgcountry d ON a.ocountry = d.countryno
GO
CREATE VIEW asgbackhlist_v AS
SELECT a.* FROM asgbackh a
GO
CREATE VIEW asgbacki_v AS
SELECT a.*, b.seapartdesc AS partdesc, c.unitdesc AS unitdesc, d.countrydesc AS ocountrydesc
FROM asgbacki a
LEFT OUTER JOIN abaseapart b ON a.partno = b.seapartno
LEFT OUTER JOIN abaunit c ON a.unit = c.unitno
LEFT OUTER JOIN abgcountry d ON a.ocountry = d.countryno
GO
CREATE VIEW asgouthlist_v AS
SELECT a.* FROM asgouth a
GO
CREATE VIEW asgouti_v AS
SELECT a.*, b.seapartdesc AS partdesc, c.unitdesc AS unitdesc, d.countrydesc AS tocountrydesc
FROM asgouti a
LEFT OUTER JOIN abaseapart b ON a.partno = b.seapartno
LEFT OUTER JOIN abaunit c ON a.unit = c.unitno
LEFT OUTER JOIN abgcountry d ON a.tocountry = d.countryno
GO
CREATE VIEW asgOutftList_v AS
SELECT a.* FROM asgOutfth a
GO
CREATE VIEW asgtranftList_v AS
SELECT a.* FROM asgtranfth a
GO
CREATE VIEW asgsurpluscarrylist_v AS
SELECT a.* FROM asgsurpluscarryh a
GO

-- Applies (@dotype 1) or takes back (@dotype 0) a surplus carry-over on the purchase-in documents:
-- each asgsurpluscarryi line leaves its source contract's purchase-in document (the line with its
-- partno and sortno = osortno loses qty and osum; asgpinh.insum loses osum), and each asgsurpluscarryii
-- line enters its receiving contract's document (the line gains inqty and osum; asgpinh.insum gains
-- osum). @dotype 0 does the opposite. The caller then copies asgpinh.insum to asgppouth.insum.
-- @returnvalue stays '' on success; it starts with 'er' (nothing changed) when a contract of the
-- carry-over has no purchase-in document.
CREATE PROCEDURE asgsurpluscarryflowconfirm_sp
    @scarryno nvarchar(30),
    @dotype int,
    @returnvalue nvarchar(200) = '' OUTPUT
AS
BEGIN
    DECLARE @sign float
    SET @returnvalue = ''
    IF EXISTS (SELECT a.ctno FROM asgsurpluscarryi a LEFT OUTER JOIN asgpinh b ON a.ctno = b.ctno
               WHERE a.scarryno = @scarryno AND b.ctno IS NULL)
    BEGIN
        SET @returnvalue = 'er:a source contract has no purchase-in document'
        RETURN 1
    END
    IF EXISTS (SELECT a.ctno FROM asgsurpluscarryii a LEFT OUTER JOIN asgpinh b ON a.ctno = b.ctno
               WHERE a.scarryno = @scarryno AND b.ctno IS NULL)
    BEGIN
        SET @returnvalue = 'er:a receiving contract has no purchase-in document'
        RETURN 1
    END
    SET @sign = 1
    IF @dotype = 0
    BEGIN
        SET @sign = -1
    END

    UPDATE asgpini SET qty = isnull(asgpini.qty, 0) - @sign * f.cqty, osum = isnull(asgpini.osum, 0) - @sign * f.csum
    FROM (SELECT ctno, partno, osortno, sum(isnull(qty, 0)) AS cqty, sum(isnull(osum, 0)) AS csum
          FROM asgsurpluscarryi WHERE scarryno = @scarryno GROUP BY ctno, partno, osortno) f
    WHERE asgpini.ctno = f.ctno AND asgpini.partno = f.partno AND asgpini.sortno = f.osortno
    UPDATE asgpinh SET insum = asgpinh.insum - @sign * f.csum
    FROM (SELECT ctno, sum(isnull(osum, 0)) AS csum
          FROM asgsurpluscarryi WHERE scarryno = @scarryno GROUP BY ctno) f
    WHERE asgpinh.ctno = f.ctno

    UPDATE asgpini SET qty = isnull(asgpini.qty, 0) + @sign * f.cqty, osum = isnull(asgpini.osum, 0) + @sign * f.csum
    FROM (SELECT ctno, partno, osortno, sum(isnull(inqty, 0)) AS cqty, sum(isnull(osum, 0)) AS csum
          FROM asgsurpluscarryii WHERE scarryno = @scarryno GROUP BY ctno, partno, osortno) f
    WHERE asgpini.ctno = f.ctno AND asgpini.partno = f.partno AND asgpini.sortno = f.osortno
    UPDATE asgpinh SET insum = asgpinh.insum + @sign * f.csum
    FROM (SELECT ctno, sum(isnull(osum, 0)) AS csum
          FROM asgsurpluscarryii WHERE scarryno = @scarryno GROUP BY ctno) f
    WHERE asgpinh.ctno = f.ctno
    RETURN 0
END
GO
