-- Database of the SG module (T-SQL). Batches are separated by GO lines.

-- Approval flows: the steps of a function's flow, and a document's pending step.
CREATE TABLE asyflow (
    funcno nvarchar(30) NOT NULL,
    flowtype nvarchar(10) NOT NULL DEFAULT 'm',
    sortno int NOT NULL DEFAULT 1,
    dotype nvarchar(30) NOT NULL,
    flowcon nvarchar(400) NULL
)
CREATE TABLE asyalert (
    refno nvarchar(40) NOT NULL,
    funcno nvarchar(30) NOT NULL,
    reffld nvarchar(30) NULL,
    dotype nvarchar(30) NULL,
    refby nvarchar(30) NULL,
    refcreateby nvarchar(30) NULL,
    remark nvarchar(200) NULL,
    createdt datetime NULL DEFAULT getdate()
)
-- Document numbers: prefix + yyMMdd + a counter that starts again each day.
CREATE TABLE asyseqno (
    seqtype nvarchar(20) NOT NULL PRIMARY KEY,
    prefix nvarchar(10) NOT NULL,
    seqdate nvarchar(6) NOT NULL DEFAULT '',
    seqno int NOT NULL DEFAULT 0
)
INSERT INTO asyseqno(seqtype,prefix) VALUES('CUSHION','CU')
INSERT INTO asyseqno(seqtype,prefix) VALUES('outno','PO')
INSERT INTO asyseqno(seqtype,prefix) VALUES('ftno','FT')
INSERT INTO asyseqno(seqtype,prefix) VALUES('smodreqno','MR')
INSERT INTO asyseqno(seqtype,prefix) VALUES('scarryno','SC')
INSERT INTO asyseqno(seqtype,prefix) VALUES('tranno','TR')
INSERT INTO asyseqno(seqtype,prefix) VALUES('backno','BT')
GO

-- Catalogue, its chapters (first two characters of code_t = last two of catalogno) and goods lines
-- (first four characters of code_t = the chapter's code_t).
CREATE TABLE abgcatalog (
    catalogno nvarchar(20) NOT NULL PRIMARY KEY,
    catalogshort nvarchar(50) NULL,
    catalogdesc nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
CREATE TABLE abgsession (
    code_t nvarchar(20) NOT NULL PRIMARY KEY,
    code_name nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
CREATE TABLE abgcomplex (
    pk_seq numeric(18,0) NOT NULL DEFAULT 0,
    code_t nvarchar(20) NOT NULL,
    code_s nvarchar(20) NULL,
    g_name nvarchar(200) NULL,
    low_rate float NULL DEFAULT 0,
    high_rate float NULL DEFAULT 0,
    out_rate float NULL DEFAULT 0,
    reg_rate float NULL DEFAULT 0,
    tax_rate float NULL DEFAULT 0,
    other_rate float NULL DEFAULT 0,
    note_s nvarchar(200) NULL,
    control_ma nvarchar(20) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
GO

-- Range search: each catalogue with its chapters and their goods lines. An empty or NULL bound
-- leaves that side open.
CREATE PROCEDURE asgcatalogsel_sp
    @fcatalogno nvarchar(20) = NULL,
    @tcatalogno nvarchar(20) = NULL,
    @fpcode_t nvarchar(20) = NULL,
    @tpcode_t nvarchar(20) = NULL,
    @fcode_t nvarchar(20) = NULL,
    @tcode_t nvarchar(20) = NULL,
    @fcode_name nvarchar(200) = NULL,
    @tcode_name nvarchar(200) = NULL
AS
SELECT a.catalogno, a.catalogshort, a.catalogdesc, b.code_t AS pcode_t, b.code_name,
       c.pk_seq, c.code_t, c.code_s, c.g_name
FROM abgcatalog a
LEFT OUTER JOIN abgsession b ON a.catalogno LIKE '%' + left(b.code_t, 2)
LEFT OUTER JOIN abgcomplex c ON left(c.code_t, 4) = b.code_t
WHERE (isnull(@fcatalogno, '') = '' OR a.catalogno >= @fcatalogno)
  AND (isnull(@tcatalogno, '') = '' OR a.catalogno <= @tcatalogno)
  AND (isnull(@fpcode_t, '') = '' OR b.code_t >= @fpcode_t)
  AND (isnull(@tpcode_t, '') = '' OR b.code_t <= @tpcode_t)
  AND (isnull(@fcode_t, '') = '' OR c.code_t >= @fcode_t)
  AND (isnull(@tcode_t, '') = '' OR c.code_t <= @tcode_t)
  AND (isnull(@fcode_name, '') = '' OR c.g_name LIKE '%' + @fcode_name + '%')
  AND (isnull(@tcode_name, '') = '' OR c.g_name <= @tcode_name)
ORDER BY a.catalogno, b.code_t, c.code_t
GO

-- Component types.
CREATE TABLE abgcomptype (
    cotpno nvarchar(20) NOT NULL PRIMARY KEY,
    cotpdesc nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
GO

----------------------------------------------------------------------------------------------------
-- Master data.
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

----------------------------------------------------------------------------------------------------
-- Out-processing contracts (SG_CT_OP, Vasgppout), their purchase-in documents (SG_CT_IP, Vasgpin) and
-- contract modification requests (SG_CT_MODREQ, Vasgppoutmodreq), with the archive of what a request
-- replaced.

-- Contract head. tranok is 1 once Asgtrantoin_sp made its purchase-in document; insum is the
-- purchase-in sum copied back when that document is done.
CREATE TABLE asgppouth (
    ctno nvarchar(30) NOT NULL PRIMARY KEY,
    dodt datetime NULL,
    duedt datetime NULL,
    company1 nvarchar(100) NULL,
    company2 nvarchar(100) NULL,
    vendno nvarchar(30) NULL,
    ctno1 nvarchar(30) NULL,
    ctno2 nvarchar(30) NULL,
    ctno3 nvarchar(30) NULL,
    seagate1 nvarchar(50) NULL,
    seagate2 nvarchar(50) NULL,
    seagate3 nvarchar(50) NULL,
    seagate4 nvarchar(50) NULL,
    seagate5 nvarchar(50) NULL,
    sign nvarchar(50) NULL,
    fromaddr nvarchar(100) NULL,
    tradeno nvarchar(30) NULL,
    levytypeno nvarchar(30) NULL,
    style3 nvarchar(30) NULL,
    doby nvarchar(30) NULL,
    outsum float NULL DEFAULT 0,
    subsum float NULL DEFAULT 0,
    subno nvarchar(30) NULL,
    subdate datetime NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    ptno nvarchar(30) NULL,
    curcode nvarchar(10) NULL,
    excrate float NULL DEFAULT 0,
    insum float NOT NULL DEFAULT 0,
    tranok bit NOT NULL DEFAULT 0,
    dook bit NOT NULL DEFAULT 0
)
-- Contract lines; sendqty is what shipping orders took out of the line.
CREATE TABLE asgppouti (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    ctno nvarchar(30) NOT NULL,
    partno nvarchar(40) NULL,
    sortno int NOT NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NULL DEFAULT 0,
    osum float NULL DEFAULT 0,
    taxrate float NULL DEFAULT 0,
    sendqty float NOT NULL DEFAULT 0
)
-- Purchase-in document of a contract (one per contract, made by Asgtrantoin_sp from the contract).
CREATE TABLE asgpinh (
    ctno nvarchar(30) NOT NULL PRIMARY KEY,
    dodt datetime NULL,
    duedt datetime NULL,
    company1 nvarchar(100) NULL,
    company2 nvarchar(100) NULL,
    vendno nvarchar(30) NULL,
    ctno1 nvarchar(30) NULL,
    ctno2 nvarchar(30) NULL,
    ctno3 nvarchar(30) NULL,
    seagate1 nvarchar(50) NULL,
    seagate2 nvarchar(50) NULL,
    seagate3 nvarchar(50) NULL,
    seagate4 nvarchar(50) NULL,
    seagate5 nvarchar(50) NULL,
    sign nvarchar(50) NULL,
    fromaddr nvarchar(100) NULL,
    tradeno nvarchar(30) NULL,
    levytypeno nvarchar(30) NULL,
    style3 nvarchar(30) NULL,
    doby nvarchar(30) NULL,
    insum float NOT NULL DEFAULT 0,
    subsum float NULL DEFAULT 0,
    subno nvarchar(30) NULL,
    subdate datetime NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    ptno nvarchar(30) NULL,
    curcode nvarchar(10) NULL,
    excrate float NULL DEFAULT 0,
    dook bit NOT NULL DEFAULT 0
)
-- Purchase-in lines; sendqty is what transfers took out (and returns put back).
CREATE TABLE asgpini (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    ctno nvarchar(30) NOT NULL,
    partno nvarchar(40) NULL,
    sortno int NOT NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NULL DEFAULT 0,
    osum float NULL DEFAULT 0,
    taxrate float NULL DEFAULT 0,
    sendqty float NOT NULL DEFAULT 0
)
GO

-- BOM rows of a contract line: oseqno is the line's seqno as text without braces (the code compares
-- '{'+oseqno+'}' with the client's seqno); qty is the line's qty times the BOM line's qty.
CREATE TABLE asgppoutibom (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    oseqno nvarchar(40) NOT NULL,
    ctno nvarchar(30) NOT NULL,
    partno nvarchar(40) NULL,
    sortno int NOT NULL DEFAULT 0,
    sqty float NULL DEFAULT 0,
    srate float NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NULL DEFAULT 0,
    remark nvarchar(200) NULL
)
-- Approval history of contracts, purchase-in documents and modification requests (deleted with them).
CREATE TABLE asgppouthist (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    ctno nvarchar(30) NOT NULL,
    dotype nvarchar(30) NULL,
    doby nvarchar(30) NULL,
    dodt datetime NULL DEFAULT getdate(),
    remark nvarchar(200) NULL
)
CREATE TABLE asgpInhist (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    ctno nvarchar(30) NOT NULL,
    dotype nvarchar(30) NULL,
    doby nvarchar(30) NULL,
    dodt datetime NULL DEFAULT getdate(),
    remark nvarchar(200) NULL
)
CREATE TABLE asgppoutmodreqhist (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    smodreqno nvarchar(40) NOT NULL,
    dotype nvarchar(30) NULL,
    doby nvarchar(30) NULL,
    dodt datetime NULL DEFAULT getdate(),
    remark nvarchar(200) NULL
)
-- Modification request of a contract: each line replaces the contract line whose sortno is its
-- osortno, or is added to the contract when there is none.
CREATE TABLE asgppoutmodreqh (
    smodreqno nvarchar(40) NOT NULL PRIMARY KEY,
    ctno nvarchar(30) NULL,
    dodt datetime NULL,
    doby nvarchar(30) NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    dook bit NOT NULL DEFAULT 0
)
CREATE TABLE asgppoutmodreqi (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    smodreqno nvarchar(40) NOT NULL,
    ctno nvarchar(30) NULL,
    partno nvarchar(40) NULL,
    sortno int NOT NULL DEFAULT 0,
    qty float NULL DEFAULT 0,
    unit nvarchar(10) NULL,
    oprice float NULL DEFAULT 0,
    osum float NULL DEFAULT 0,
    taxrate float NULL DEFAULT 0,
    osortno int NULL DEFAULT 0,
    ocountry nvarchar(10) NULL
)
-- Archive: the contract (head, lines, BOM rows) and its purchase-in document as they were before the
-- request smodreqno was applied; lines and BOM rows keep their seqno and oseqno.
CREATE TABLE asgppouthstory (
    smodreqno nvarchar(40) NOT NULL,
    ctno nvarchar(30) NOT NULL,
    dodt datetime NULL,
    duedt datetime NULL,
    company1 nvarchar(100) NULL,
    company2 nvarchar(100) NULL,
    vendno nvarchar(30) NULL,
    ctno1 nvarchar(30) NULL,
    ctno2 nvarchar(30) NULL,
    ctno3 nvarchar(30) NULL,
    seagate1 nvarchar(50) NULL,
    seagate2 nvarchar(50) NULL,
    seagate3 nvarchar(50) NULL,
    seagate4 nvarchar(50) NULL,
    seagate5 nvarchar(50) NULL,
    sign nvarchar(50) NULL,
    fromaddr nvarchar(100) NULL,
    tradeno nvarchar(30) NULL,
    levytypeno nvarchar(30) NULL,
    style3 nvarchar(30) NULL,
    doby nvarchar(30) NULL,
    outsum float NULL,
    subsum float NULL,
    subno nvarchar(30) NULL,
    subdate datetime NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL,
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL,
    ptno nvarchar(30) NULL,
    curcode nvarchar(10) NULL,
    excrate float NULL,
    insum float NULL,
    tranok bit NULL,
    dook bit NULL,
    CONSTRAINT pk_asgppouthstory PRIMARY KEY (smodreqno, ctno)
)
CREATE TABLE asgppoutistory (
    smodreqno nvarchar(40) NOT NULL,
    seqno uniqueidentifier NOT NULL,
    ctno nvarchar(30) NOT NULL,
    partno nvarchar(40) NULL,
    sortno int NULL,
    qty float NULL,
    unit nvarchar(10) NULL,
    oprice float NULL,
    osum float NULL,
    taxrate float NULL,
    sendqty float NULL,
    CONSTRAINT pk_asgppoutistory PRIMARY KEY (smodreqno, seqno)
)
CREATE TABLE asgppoutibomstory (
    smodreqno nvarchar(40) NOT NULL,
    seqno uniqueidentifier NOT NULL,
    oseqno nvarchar(40) NOT NULL,
    ctno nvarchar(30) NOT NULL,
    partno nvarchar(40) NULL,
    sortno int NULL,
    sqty float NULL,
    srate float NULL,
    qty float NULL,
    unit nvarchar(10) NULL,
    oprice float NULL,
    remark nvarchar(200) NULL,
    CONSTRAINT pk_asgppoutibomstory PRIMARY KEY (smodreqno, seqno)
)
CREATE TABLE asgpInhstory (
    smodreqno nvarchar(40) NOT NULL,
    ctno nvarchar(30) NOT NULL,
    dodt datetime NULL,
    duedt datetime NULL,
    company1 nvarchar(100) NULL,
    company2 nvarchar(100) NULL,
    vendno nvarchar(30) NULL,
    ctno1 nvarchar(30) NULL,
    ctno2 nvarchar(30) NULL,
    ctno3 nvarchar(30) NULL,
    seagate1 nvarchar(50) NULL,
    seagate2 nvarchar(50) NULL,
    seagate3 nvarchar(50) NULL,
    seagate4 nvarchar(50) NULL,
    seagate5 nvarchar(50) NULL,
    sign nvarchar(50) NULL,
    fromaddr nvarchar(100) NULL,
    tradeno nvarchar(30) NULL,
    levytypeno nvarchar(30) NULL,
    style3 nvarchar(30) NULL,
    doby nvarchar(30) NULL,
    insum float NULL,
    subsum float NULL,
    subno nvarchar(30) NULL,
    subdate datetime NULL,
    remark nvarchar(200) NULL,
    createby nvarchar(30) NULL,
    createdt datetime NULL,
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL,
    ptno nvarchar(30) NULL,
    curcode nvarchar(10) NULL,
    excrate float NULL,
    dook bit NULL,
    CONSTRAINT pk_asgpInhstory PRIMARY KEY (smodreqno, ctno)
)
CREATE TABLE asgpInistory (
    smodreqno nvarchar(40) NOT NULL,
    seqno uniqueidentifier NOT NULL,
    ctno nvarchar(30) NOT NULL,
    partno nvarchar(40) NULL,
    sortno int NULL,
    qty float NULL,
    unit nvarchar(10) NULL,
    oprice float NULL,
    osum float NULL,
    taxrate float NULL,
    sendqty float NULL,
    CONSTRAINT pk_asgpInistory PRIMARY KEY (smodreqno, seqno)
)
GO

CREATE VIEW asgppouth_v AS
SELECT a.* FROM asgppouth a
GO

CREATE VIEW asgpinh_v AS
SELECT a.* FROM asgpinh a
GO

-- A request with the supplier of its contract.
CREATE VIEW asgppoutmodreqlist_v AS
SELECT a.*, b.vendno AS vendno
FROM asgppoutmodreqh a
LEFT OUTER JOIN asgppouth b ON a.ctno = b.ctno
GO

-- An archived contract head with the date of the request that replaced it.
CREATE VIEW asgppoutoldh_v AS
SELECT a.*, b.dodt AS moddodt
FROM asgppouthstory a
LEFT OUTER JOIN asgppoutmodreqh b ON a.smodreqno = b.smodreqno
GO

-- An archived purchase-in head with the date of the request that replaced it.
CREATE VIEW asgpinoldh_v AS
SELECT a.*, b.dodt AS moddodt
FROM asgpInhstory a
LEFT OUTER JOIN asgppoutmodreqh b ON a.smodreqno = b.smodreqno
GO

-- Opens the BOM of a contract (Vasgppout.DoOpenBOM, run by every save of the contract): with
-- @openbom 1 each line that has no BOM rows yet gets one row per line of its part's BOM, its qty
-- being the contract line's qty times the BOM line's qty.
CREATE PROCEDURE asgppoutiBOM_SP
    @ctno nvarchar(30),
    @openbom int = 1
AS
BEGIN
    IF @openbom = 1
    BEGIN
        INSERT INTO asgppoutibom(oseqno, ctno, partno, sortno, sqty, srate, qty, unit, oprice, remark)
        SELECT convert(nvarchar(40), a.seqno), a.ctno, b.cpartno, b.sortno, b.sqty, b.srate, a.qty * b.qty,
               b.unit, b.oprice, b.remark
        FROM asgppouti a
        INNER JOIN asgbomh h ON h.partno = a.partno
        INNER JOIN asgbomi b ON b.partno = h.partno
        WHERE a.ctno = @ctno
          AND (SELECT count(*) FROM asgppoutibom c WHERE c.oseqno = convert(nvarchar(40), a.seqno)) = 0
    END
    RETURN 0
END
GO

-- Transfers a contract to its purchase-in document (Vasgppout.TranToIn): copies the head and lines
-- into asgpinh/asgpini (insum being the sum of the lines), marks the contract transferred and returns
-- 0. Returns 1 when the contract was already transferred, 2 when there is no such contract.
CREATE PROCEDURE Asgtrantoin_sp
    @ctno nvarchar(30)
AS
BEGIN
    IF NOT EXISTS (SELECT ctno FROM asgppouth WHERE ctno = @ctno)
    BEGIN
        RETURN 2
    END
    IF EXISTS (SELECT ctno FROM asgppouth WHERE ctno = @ctno AND tranok = 1)
    BEGIN
        RETURN 1
    END
    IF EXISTS (SELECT ctno FROM asgpinh WHERE ctno = @ctno)
    BEGIN
        RETURN 1
    END
    INSERT INTO asgpinh(ctno, dodt, duedt, company1, company2, vendno, ctno1, ctno2, ctno3,
        seagate1, seagate2, seagate3, seagate4, seagate5, sign, fromaddr, tradeno, levytypeno, style3,
        doby, subsum, subno, subdate, remark, createby, lasteditby, ptno, curcode, excrate)
    SELECT ctno, dodt, duedt, company1, company2, vendno, ctno1, ctno2, ctno3,
        seagate1, seagate2, seagate3, seagate4, seagate5, sign, fromaddr, tradeno, levytypeno, style3,
        doby, subsum, subno, subdate, remark, createby, lasteditby, ptno, curcode, excrate
    FROM asgppouth WHERE ctno = @ctno
    INSERT INTO asgpini(ctno, partno, sortno, qty, unit, oprice, osum, taxrate)
    SELECT ctno, partno, sortno, qty, unit, oprice, osum, taxrate
    FROM asgppouti WHERE ctno = @ctno
    UPDATE asgpinh SET insum = (SELECT isnull(sum(osum), 0) FROM asgpini WHERE ctno = @ctno) WHERE ctno = @ctno
    UPDATE asgppouth SET tranok = 1 WHERE ctno = @ctno
    RETURN 0
END
GO

-- Applies (@dotype '1') or takes back ('0') a contract modification request (Vasgppoutmodreq.FlowConfirm).
-- '1' archives the contract's head, lines and BOM rows and its purchase-in document under the request
-- number, then each request line replaces the contract line whose sortno is its osortno (or is added
-- with that sortno) and the BOM of those lines is opened again. '0' puts the replaced lines and their
-- BOM rows back from the archive, removes the lines the request added and drops the archive.
CREATE PROCEDURE asgppoutmodreq_sp
    @smodreqno nvarchar(40),
    @dotype nvarchar(50)
AS
BEGIN
    DECLARE @ctno nvarchar(30)
    IF @dotype = '1'
    BEGIN
        IF EXISTS (SELECT smodreqno FROM asgppouthstory WHERE smodreqno = @smodreqno)
        BEGIN
            RETURN 0
        END
        SELECT @ctno = ctno FROM asgppoutmodreqh WHERE smodreqno = @smodreqno
        IF NOT EXISTS (SELECT ctno FROM asgppouth WHERE ctno = @ctno)
        BEGIN
            RETURN 1
        END
        INSERT INTO asgppouthstory(smodreqno, ctno, dodt, duedt, company1, company2, vendno, ctno1, ctno2, ctno3,
            seagate1, seagate2, seagate3, seagate4, seagate5, sign, fromaddr, tradeno, levytypeno, style3, doby,
            outsum, subsum, subno, subdate, remark, createby, createdt, lasteditby, lasteditdt, ptno, curcode,
            excrate, insum, tranok, dook)
        SELECT @smodreqno, ctno, dodt, duedt, company1, company2, vendno, ctno1, ctno2, ctno3,
            seagate1, seagate2, seagate3, seagate4, seagate5, sign, fromaddr, tradeno, levytypeno, style3, doby,
            outsum, subsum, subno, subdate, remark, createby, createdt, lasteditby, lasteditdt, ptno, curcode,
            excrate, insum, tranok, dook
        FROM asgppouth WHERE ctno = @ctno
        INSERT INTO asgppoutistory(smodreqno, seqno, ctno, partno, sortno, qty, unit, oprice, osum, taxrate, sendqty)
        SELECT @smodreqno, seqno, ctno, partno, sortno, qty, unit, oprice, osum, taxrate, sendqty
        FROM asgppouti WHERE ctno = @ctno
        INSERT INTO asgppoutibomstory(smodreqno, seqno, oseqno, ctno, partno, sortno, sqty, srate, qty, unit, oprice, remark)
        SELECT @smodreqno, seqno, oseqno, ctno, partno, sortno, sqty, srate, qty, unit, oprice, remark
        FROM asgppoutibom WHERE ctno = @ctno
        INSERT INTO asgpInhstory(smodreqno, ctno, dodt, duedt, company1, company2, vendno, ctno1, ctno2, ctno3,
            seagate1, seagate2, seagate3, seagate4, seagate5, sign, fromaddr, tradeno, levytypeno, style3, doby,
            insum, subsum, subno, subdate, remark, createby, createdt, lasteditby, lasteditdt, ptno, curcode,
            excrate, dook)
        SELECT @smodreqno, ctno, dodt, duedt, company1, company2, vendno, ctno1, ctno2, ctno3,
            seagate1, seagate2, seagate3, seagate4, seagate5, sign, fromaddr, tradeno, levytypeno, style3, doby,
            insum, subsum, subno, subdate, remark, createby, createdt, lasteditby, lasteditdt, ptno, curcode,
            excrate, dook
        FROM asgpinh WHERE ctno = @ctno
        INSERT INTO asgpInistory(smodreqno, seqno, ctno, partno, sortno, qty, unit, oprice, osum, taxrate, sendqty)
        SELECT @smodreqno, seqno, ctno, partno, sortno, qty, unit, oprice, osum, taxrate, sendqty
        FROM asgpini WHERE ctno = @ctno

        UPDATE asgppouti SET partno = r.partno, qty = r.qty, unit = r.unit, oprice = r.oprice, osum = r.osum,
            taxrate = r.taxrate
        FROM asgppoutmodreqi r
        WHERE r.smodreqno = @smodreqno AND asgppouti.ctno = @ctno AND asgppouti.sortno = r.osortno
        INSERT INTO asgppouti(ctno, partno, sortno, qty, unit, oprice, osum, taxrate)
        SELECT @ctno, r.partno, r.osortno, r.qty, r.unit, r.oprice, r.osum, r.taxrate
        FROM asgppoutmodreqi r
        WHERE r.smodreqno = @smodreqno
          AND (SELECT count(*) FROM asgppouti i WHERE i.ctno = @ctno AND i.sortno = r.osortno) = 0

        DELETE FROM asgppoutibom WHERE ctno = @ctno
          AND (SELECT count(*) FROM asgppouti i INNER JOIN asgppoutmodreqi r ON r.osortno = i.sortno
               WHERE r.smodreqno = @smodreqno AND i.ctno = @ctno
                 AND convert(nvarchar(40), i.seqno) = asgppoutibom.oseqno) > 0
        INSERT INTO asgppoutibom(oseqno, ctno, partno, sortno, sqty, srate, qty, unit, oprice, remark)
        SELECT convert(nvarchar(40), a.seqno), a.ctno, b.cpartno, b.sortno, b.sqty, b.srate, a.qty * b.qty,
               b.unit, b.oprice, b.remark
        FROM asgppouti a
        INNER JOIN asgbomh h ON h.partno = a.partno
        INNER JOIN asgbomi b ON b.partno = h.partno
        WHERE a.ctno = @ctno
          AND (SELECT count(*) FROM asgppoutibom c WHERE c.oseqno = convert(nvarchar(40), a.seqno)) = 0
    END
    IF @dotype = '0'
    BEGIN
        IF NOT EXISTS (SELECT smodreqno FROM asgppouthstory WHERE smodreqno = @smodreqno)
        BEGIN
            RETURN 0
        END
        SELECT @ctno = ctno FROM asgppouthstory WHERE smodreqno = @smodreqno

        DELETE FROM asgppoutibom WHERE ctno = @ctno
          AND (SELECT count(*) FROM asgppouti i INNER JOIN asgppoutmodreqi r ON r.osortno = i.sortno
               WHERE r.smodreqno = @smodreqno AND i.ctno = @ctno
                 AND convert(nvarchar(40), i.seqno) = asgppoutibom.oseqno) > 0
        DELETE FROM asgppouti WHERE ctno = @ctno
          AND (SELECT count(*) FROM asgppoutistory s WHERE s.smodreqno = @smodreqno AND s.seqno = asgppouti.seqno) = 0
          AND (SELECT count(*) FROM asgppoutmodreqi r WHERE r.smodreqno = @smodreqno AND r.osortno = asgppouti.sortno) > 0
        UPDATE asgppouti SET partno = s.partno, qty = s.qty, unit = s.unit, oprice = s.oprice, osum = s.osum,
            taxrate = s.taxrate
        FROM asgppoutistory s
        WHERE s.smodreqno = @smodreqno AND asgppouti.seqno = s.seqno
        INSERT INTO asgppoutibom(seqno, oseqno, ctno, partno, sortno, sqty, srate, qty, unit, oprice, remark)
        SELECT b.seqno, b.oseqno, b.ctno, b.partno, b.sortno, b.sqty, b.srate, b.qty, b.unit, b.oprice, b.remark
        FROM asgppoutibomstory b
        WHERE b.smodreqno = @smodreqno
          AND (SELECT count(*) FROM asgppouti i INNER JOIN asgppoutmodreqi r ON r.osortno = i.sortno
               WHERE r.smodreqno = @smodreqno AND i.ctno = @ctno
                 AND convert(nvarchar(40), i.seqno) = b.oseqno) > 0

        DELETE FROM asgppouthstory WHERE smodreqno = @smodreqno
        DELETE FROM asgppoutistory WHERE smodreqno = @smodreqno
        DELETE FROM asgppoutibomstory WHERE smodreqno = @smodreqno
        DELETE FROM asgpInhstory WHERE smodreqno = @smodreqno
        DELETE FROM asgpInistory WHERE smodreqno = @smodreqno
    END
    RETURN 0
END
GO

----------------------------------------------------------------------------------------------------
-- Shipping, transfer, return, weighing-note and surplus carry-over documents.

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

----------------------------------------------------------------------------------------------------
-- Instant stock report and cushions (VaInstant, funcno SG_SH_CUSHION).

-- Users (the framework's user table; the report and cushion pages read lname).
CREATE TABLE asyuser (
    userno nvarchar(30) NOT NULL PRIMARY KEY,
    lname nvarchar(50) NULL
)
-- Report criteria of a refno: eight categories of ranges (part, sea part, date, vendor; category 3
-- adds a store range and store type, category 7 a contract range instead of part and vendor).
-- An empty bound leaves that side open; an empty date ('' is 1900-01-01) too. iflock=1 keeps the
-- end dates when the report is run again (SetItemRpt).
CREATE TABLE asgInstanth (
    refno nvarchar(20) NOT NULL PRIMARY KEY,
    fpartno1 nvarchar(40) NOT NULL DEFAULT '',
    tpartno1 nvarchar(40) NOT NULL DEFAULT '',
    fseapartno1 nvarchar(40) NOT NULL DEFAULT '',
    tseapartno1 nvarchar(40) NOT NULL DEFAULT '',
    lockdate1 datetime NULL,
    fdate1 datetime NULL,
    tdate1 datetime NULL,
    vendno1 nvarchar(30) NOT NULL DEFAULT '',
    fpartno2 nvarchar(40) NOT NULL DEFAULT '',
    tpartno2 nvarchar(40) NOT NULL DEFAULT '',
    fseapartno2 nvarchar(40) NOT NULL DEFAULT '',
    tseapartno2 nvarchar(40) NOT NULL DEFAULT '',
    lockdate2 datetime NULL,
    fdate2 datetime NULL,
    tdate2 datetime NULL,
    vendno2 nvarchar(30) NOT NULL DEFAULT '',
    fpartno3 nvarchar(40) NOT NULL DEFAULT '',
    tpartno3 nvarchar(40) NOT NULL DEFAULT '',
    fseapartno3 nvarchar(40) NOT NULL DEFAULT '',
    tseapartno3 nvarchar(40) NOT NULL DEFAULT '',
    lockdate3 datetime NULL,
    fdate3 datetime NULL,
    tdate3 datetime NULL,
    vendno3 nvarchar(30) NOT NULL DEFAULT '',
    fstoreno3 nvarchar(20) NOT NULL DEFAULT '',
    tstoreno3 nvarchar(20) NOT NULL DEFAULT '',
    storetype nvarchar(20) NOT NULL DEFAULT '',
    fpartno4 nvarchar(40) NOT NULL DEFAULT '',
    tpartno4 nvarchar(40) NOT NULL DEFAULT '',
    fseapartno4 nvarchar(40) NOT NULL DEFAULT '',
    tseapartno4 nvarchar(40) NOT NULL DEFAULT '',
    lockdate4 datetime NULL,
    fdate4 datetime NULL,
    tdate4 datetime NULL,
    vendno4 nvarchar(30) NOT NULL DEFAULT '',
    fpartno5 nvarchar(40) NOT NULL DEFAULT '',
    tpartno5 nvarchar(40) NOT NULL DEFAULT '',
    fseapartno5 nvarchar(40) NOT NULL DEFAULT '',
    tseapartno5 nvarchar(40) NOT NULL DEFAULT '',
    lockdate5 datetime NULL,
    fdate5 datetime NULL,
    tdate5 datetime NULL,
    vendno5 nvarchar(30) NOT NULL DEFAULT '',
    fpartno6 nvarchar(40) NOT NULL DEFAULT '',
    tpartno6 nvarchar(40) NOT NULL DEFAULT '',
    fseapartno6 nvarchar(40) NOT NULL DEFAULT '',
    tseapartno6 nvarchar(40) NOT NULL DEFAULT '',
    lockdate6 datetime NULL,
    fdate6 datetime NULL,
    tdate6 datetime NULL,
    vendno6 nvarchar(30) NOT NULL DEFAULT '',
    fseapartno7 nvarchar(40) NOT NULL DEFAULT '',
    tseapartno7 nvarchar(40) NOT NULL DEFAULT '',
    lockdate7 datetime NULL,
    fdate7 datetime NULL,
    tdate7 datetime NULL,
    fctno7 nvarchar(40) NOT NULL DEFAULT '',
    tctno7 nvarchar(40) NOT NULL DEFAULT '',
    fseapartno8 nvarchar(40) NOT NULL DEFAULT '',
    tseapartno8 nvarchar(40) NOT NULL DEFAULT '',
    lockdate8 datetime NULL,
    fdate8 datetime NULL,
    tdate8 datetime NULL,
    vendno8 nvarchar(30) NOT NULL DEFAULT '',
    remark nvarchar(200) NULL,
    times float NOT NULL DEFAULT 0,
    pagetime float NOT NULL DEFAULT 0,
    isgreen bit NOT NULL DEFAULT 0,
    isblue bit NOT NULL DEFAULT 0,
    isyellow bit NOT NULL DEFAULT 0,
    isred bit NOT NULL DEFAULT 0,
    iflock bit NOT NULL DEFAULT 0,
    iftranvend bit NOT NULL DEFAULT 0,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
-- Users allowed on a refno's report (display=1 shows it to them).
CREATE TABLE asgInstanthuser (
    refno nvarchar(20) NOT NULL,
    sortno int NOT NULL DEFAULT 0,
    userno nvarchar(30) NOT NULL,
    display bit NOT NULL DEFAULT 0,
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate(),
    CONSTRAINT pk_asgInstanthuser PRIMARY KEY (refno, userno)
)
-- The report's lines: the purchase-in lines (pinseqno) each category (instant '1'..'8') selected,
-- weight3 their quantity. A cushion (Setcushno) overwrites weight3 and sets iflock; locked lines
-- are kept when the report is built again.
CREATE TABLE asgInstantmaini (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    refno nvarchar(20) NOT NULL,
    instant nvarchar(2) NOT NULL,
    pinseqno uniqueidentifier NULL,
    ctno nvarchar(30) NULL,
    seapartno nvarchar(40) NULL,
    seapartdesc nvarchar(200) NULL,
    dodt datetime NULL,
    vendno nvarchar(30) NULL,
    unitdesc nvarchar(50) NULL,
    weight3 float NOT NULL DEFAULT 0,
    iflock bit NOT NULL DEFAULT 0,
    remark nvarchar(200) NULL,
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
-- The report's totals: weight3 of a refno's lines per sea part and category.
CREATE TABLE asginstanttype (
    refno nvarchar(20) NOT NULL,
    seapartno nvarchar(40) NOT NULL,
    instant nvarchar(2) NOT NULL,
    weight3 float NOT NULL DEFAULT 0,
    CONSTRAINT pk_asginstanttype PRIMARY KEY (refno, seapartno, instant)
)
-- Cushions: adjusted weights of report lines (oseqno = asgInstantmaini.seqno, orefno its refno).
CREATE TABLE asgInstantCushh (
    cushno nvarchar(20) NOT NULL PRIMARY KEY,
    dodt datetime NULL,
    doby nvarchar(30) NULL,
    remark nvarchar(200) NULL,
    dook bit NOT NULL DEFAULT 0,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
CREATE TABLE asgInstantCushi (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    cushno nvarchar(20) NOT NULL,
    sortno int NOT NULL DEFAULT 0,
    orefno nvarchar(20) NULL,
    oseqno uniqueidentifier NULL,
    seapartno nvarchar(40) NULL,
    seapartdesc nvarchar(200) NULL,
    lockdate datetime NULL,
    weight3 float NOT NULL DEFAULT 0,
    vendno nvarchar(30) NULL,
    vendname nvarchar(100) NULL,
    unitdesc nvarchar(50) NULL,
    curdesc nvarchar(50) NULL,
    remark nvarchar(200) NULL,
    Instant nvarchar(2) NULL,
    iflock bit NOT NULL DEFAULT 0,
    createby nvarchar(30) NULL,
    createdt datetime NULL DEFAULT getdate(),
    lasteditby nvarchar(30) NULL,
    lasteditdt datetime NULL DEFAULT getdate()
)
-- Approval history of a cushion.
CREATE TABLE asgInstantCushhist (
    seqno uniqueidentifier NOT NULL DEFAULT newid() PRIMARY KEY,
    cushno nvarchar(20) NOT NULL,
    dotype nvarchar(30) NULL,
    doby nvarchar(30) NULL,
    dodt datetime NULL DEFAULT getdate(),
    remark nvarchar(200) NULL
)
GO

-- Builds the report of @refno1 from its criteria in asgInstanth: each category whose ranges (or
-- vendor) are filled takes the purchase-in lines (asgpini with its head asgpinh) inside them into
-- asgInstantmaini (instant = the category, weight3 = the line's qty); asginstanttype then holds the
-- totals per sea part and category. The part range bounds the line's partno and the sea part range
-- the part's seapartno; the dates bound the purchase-in date (an empty end date leaves it open).
-- Lines locked by a cushion keep their row and weight. Purchase-in lines carry no store, so none is
-- inside a filled store range or type of category 3. @ifrun is the caller's run flag (passed empty).
CREATE PROCEDURE asgInstantmain_sp
    @refno1 varchar(20),
    @ifrun varchar(2) = ''
AS
BEGIN
    DELETE FROM asgInstantmaini WHERE refno = @refno1 AND iflock = 0
    IF EXISTS (SELECT refno FROM asgInstanth WHERE refno = @refno1 AND fpartno1 + tpartno1 + fseapartno1 + tseapartno1 + vendno1 <> '')
    BEGIN
        INSERT INTO asgInstantmaini(refno, instant, pinseqno, ctno, seapartno, seapartdesc, dodt, vendno, unitdesc, weight3)
        SELECT h.refno, '1', i.seqno, i.ctno, b.seapartno, b.seapartdesc, p.dodt, p.vendno, c.unitdesc, isnull(i.qty, 0)
        FROM asgpini i INNER JOIN asgpinh p ON i.ctno = p.ctno INNER JOIN abaseapart b ON i.partno = b.seapartno
        INNER JOIN asgInstanth h ON h.refno = @refno1 LEFT OUTER JOIN abaunit c ON i.unit = c.unitno
        WHERE (h.fpartno1 = '' OR i.partno >= h.fpartno1) AND (h.tpartno1 = '' OR i.partno <= h.tpartno1)
          AND (h.fseapartno1 = '' OR b.seapartno >= h.fseapartno1) AND (h.tseapartno1 = '' OR b.seapartno <= h.tseapartno1)
          AND (h.vendno1 = '' OR p.vendno = h.vendno1)
          AND (h.fdate1 IS NULL OR p.dodt >= h.fdate1) AND (h.tdate1 IS NULL OR h.tdate1 < '1900-01-02' OR p.dodt <= h.tdate1)
          AND NOT EXISTS (SELECT m.seqno FROM asgInstantmaini m WHERE m.refno = h.refno AND m.instant = '1' AND m.pinseqno = i.seqno)
    END
    IF EXISTS (SELECT refno FROM asgInstanth WHERE refno = @refno1 AND fpartno2 + tpartno2 + fseapartno2 + tseapartno2 + vendno2 <> '')
    BEGIN
        INSERT INTO asgInstantmaini(refno, instant, pinseqno, ctno, seapartno, seapartdesc, dodt, vendno, unitdesc, weight3)
        SELECT h.refno, '2', i.seqno, i.ctno, b.seapartno, b.seapartdesc, p.dodt, p.vendno, c.unitdesc, isnull(i.qty, 0)
        FROM asgpini i INNER JOIN asgpinh p ON i.ctno = p.ctno INNER JOIN abaseapart b ON i.partno = b.seapartno
        INNER JOIN asgInstanth h ON h.refno = @refno1 LEFT OUTER JOIN abaunit c ON i.unit = c.unitno
        WHERE (h.fpartno2 = '' OR i.partno >= h.fpartno2) AND (h.tpartno2 = '' OR i.partno <= h.tpartno2)
          AND (h.fseapartno2 = '' OR b.seapartno >= h.fseapartno2) AND (h.tseapartno2 = '' OR b.seapartno <= h.tseapartno2)
          AND (h.vendno2 = '' OR p.vendno = h.vendno2)
          AND (h.fdate2 IS NULL OR p.dodt >= h.fdate2) AND (h.tdate2 IS NULL OR h.tdate2 < '1900-01-02' OR p.dodt <= h.tdate2)
          AND NOT EXISTS (SELECT m.seqno FROM asgInstantmaini m WHERE m.refno = h.refno AND m.instant = '2' AND m.pinseqno = i.seqno)
    END
    IF EXISTS (SELECT refno FROM asgInstanth WHERE refno = @refno1 AND fpartno3 + tpartno3 + fseapartno3 + tseapartno3 + vendno3 <> '')
    BEGIN
        INSERT INTO asgInstantmaini(refno, instant, pinseqno, ctno, seapartno, seapartdesc, dodt, vendno, unitdesc, weight3)
        SELECT h.refno, '3', i.seqno, i.ctno, b.seapartno, b.seapartdesc, p.dodt, p.vendno, c.unitdesc, isnull(i.qty, 0)
        FROM asgpini i INNER JOIN asgpinh p ON i.ctno = p.ctno INNER JOIN abaseapart b ON i.partno = b.seapartno
        INNER JOIN asgInstanth h ON h.refno = @refno1 LEFT OUTER JOIN abaunit c ON i.unit = c.unitno
        WHERE (h.fpartno3 = '' OR i.partno >= h.fpartno3) AND (h.tpartno3 = '' OR i.partno <= h.tpartno3)
          AND (h.fseapartno3 = '' OR b.seapartno >= h.fseapartno3) AND (h.tseapartno3 = '' OR b.seapartno <= h.tseapartno3)
          AND (h.vendno3 = '' OR p.vendno = h.vendno3)
          AND h.fstoreno3 + h.tstoreno3 + h.storetype = ''
          AND (h.fdate3 IS NULL OR p.dodt >= h.fdate3) AND (h.tdate3 IS NULL OR h.tdate3 < '1900-01-02' OR p.dodt <= h.tdate3)
          AND NOT EXISTS (SELECT m.seqno FROM asgInstantmaini m WHERE m.refno = h.refno AND m.instant = '3' AND m.pinseqno = i.seqno)
    END
    IF EXISTS (SELECT refno FROM asgInstanth WHERE refno = @refno1 AND fpartno4 + tpartno4 + fseapartno4 + tseapartno4 + vendno4 <> '')
    BEGIN
        INSERT INTO asgInstantmaini(refno, instant, pinseqno, ctno, seapartno, seapartdesc, dodt, vendno, unitdesc, weight3)
        SELECT h.refno, '4', i.seqno, i.ctno, b.seapartno, b.seapartdesc, p.dodt, p.vendno, c.unitdesc, isnull(i.qty, 0)
        FROM asgpini i INNER JOIN asgpinh p ON i.ctno = p.ctno INNER JOIN abaseapart b ON i.partno = b.seapartno
        INNER JOIN asgInstanth h ON h.refno = @refno1 LEFT OUTER JOIN abaunit c ON i.unit = c.unitno
        WHERE (h.fpartno4 = '' OR i.partno >= h.fpartno4) AND (h.tpartno4 = '' OR i.partno <= h.tpartno4)
          AND (h.fseapartno4 = '' OR b.seapartno >= h.fseapartno4) AND (h.tseapartno4 = '' OR b.seapartno <= h.tseapartno4)
          AND (h.vendno4 = '' OR p.vendno = h.vendno4)
          AND (h.fdate4 IS NULL OR p.dodt >= h.fdate4) AND (h.tdate4 IS NULL OR h.tdate4 < '1900-01-02' OR p.dodt <= h.tdate4)
          AND NOT EXISTS (SELECT m.seqno FROM asgInstantmaini m WHERE m.refno = h.refno AND m.instant = '4' AND m.pinseqno = i.seqno)
    END
    IF EXISTS (SELECT refno FROM asgInstanth WHERE refno = @refno1 AND fpartno5 + tpartno5 + fseapartno5 + tseapartno5 + vendno5 <> '')
    BEGIN
        INSERT INTO asgInstantmaini(refno, instant, pinseqno, ctno, seapartno, seapartdesc, dodt, vendno, unitdesc, weight3)
        SELECT h.refno, '5', i.seqno, i.ctno, b.seapartno, b.seapartdesc, p.dodt, p.vendno, c.unitdesc, isnull(i.qty, 0)
        FROM asgpini i INNER JOIN asgpinh p ON i.ctno = p.ctno INNER JOIN abaseapart b ON i.partno = b.seapartno
        INNER JOIN asgInstanth h ON h.refno = @refno1 LEFT OUTER JOIN abaunit c ON i.unit = c.unitno
        WHERE (h.fpartno5 = '' OR i.partno >= h.fpartno5) AND (h.tpartno5 = '' OR i.partno <= h.tpartno5)
          AND (h.fseapartno5 = '' OR b.seapartno >= h.fseapartno5) AND (h.tseapartno5 = '' OR b.seapartno <= h.tseapartno5)
          AND (h.vendno5 = '' OR p.vendno = h.vendno5)
          AND (h.fdate5 IS NULL OR p.dodt >= h.fdate5) AND (h.tdate5 IS NULL OR h.tdate5 < '1900-01-02' OR p.dodt <= h.tdate5)
          AND NOT EXISTS (SELECT m.seqno FROM asgInstantmaini m WHERE m.refno = h.refno AND m.instant = '5' AND m.pinseqno = i.seqno)
    END
    IF EXISTS (SELECT refno FROM asgInstanth WHERE refno = @refno1 AND fpartno6 + tpartno6 + fseapartno6 + tseapartno6 + vendno6 <> '')
    BEGIN
        INSERT INTO asgInstantmaini(refno, instant, pinseqno, ctno, seapartno, seapartdesc, dodt, vendno, unitdesc, weight3)
        SELECT h.refno, '6', i.seqno, i.ctno, b.seapartno, b.seapartdesc, p.dodt, p.vendno, c.unitdesc, isnull(i.qty, 0)
        FROM asgpini i INNER JOIN asgpinh p ON i.ctno = p.ctno INNER JOIN abaseapart b ON i.partno = b.seapartno
        INNER JOIN asgInstanth h ON h.refno = @refno1 LEFT OUTER JOIN abaunit c ON i.unit = c.unitno
        WHERE (h.fpartno6 = '' OR i.partno >= h.fpartno6) AND (h.tpartno6 = '' OR i.partno <= h.tpartno6)
          AND (h.fseapartno6 = '' OR b.seapartno >= h.fseapartno6) AND (h.tseapartno6 = '' OR b.seapartno <= h.tseapartno6)
          AND (h.vendno6 = '' OR p.vendno = h.vendno6)
          AND (h.fdate6 IS NULL OR p.dodt >= h.fdate6) AND (h.tdate6 IS NULL OR h.tdate6 < '1900-01-02' OR p.dodt <= h.tdate6)
          AND NOT EXISTS (SELECT m.seqno FROM asgInstantmaini m WHERE m.refno = h.refno AND m.instant = '6' AND m.pinseqno = i.seqno)
    END
    IF EXISTS (SELECT refno FROM asgInstanth WHERE refno = @refno1 AND fseapartno7 + tseapartno7 + fctno7 + tctno7 <> '')
    BEGIN
        INSERT INTO asgInstantmaini(refno, instant, pinseqno, ctno, seapartno, seapartdesc, dodt, vendno, unitdesc, weight3)
        SELECT h.refno, '7', i.seqno, i.ctno, b.seapartno, b.seapartdesc, p.dodt, p.vendno, c.unitdesc, isnull(i.qty, 0)
        FROM asgpini i INNER JOIN asgpinh p ON i.ctno = p.ctno INNER JOIN abaseapart b ON i.partno = b.seapartno
        INNER JOIN asgInstanth h ON h.refno = @refno1 LEFT OUTER JOIN abaunit c ON i.unit = c.unitno
        WHERE (h.fseapartno7 = '' OR b.seapartno >= h.fseapartno7) AND (h.tseapartno7 = '' OR b.seapartno <= h.tseapartno7)
          AND (h.fctno7 = '' OR i.ctno >= h.fctno7) AND (h.tctno7 = '' OR i.ctno <= h.tctno7)
          AND (h.fdate7 IS NULL OR p.dodt >= h.fdate7) AND (h.tdate7 IS NULL OR h.tdate7 < '1900-01-02' OR p.dodt <= h.tdate7)
          AND NOT EXISTS (SELECT m.seqno FROM asgInstantmaini m WHERE m.refno = h.refno AND m.instant = '7' AND m.pinseqno = i.seqno)
    END
    IF EXISTS (SELECT refno FROM asgInstanth WHERE refno = @refno1 AND fseapartno8 + tseapartno8 + vendno8 <> '')
    BEGIN
        INSERT INTO asgInstantmaini(refno, instant, pinseqno, ctno, seapartno, seapartdesc, dodt, vendno, unitdesc, weight3)
        SELECT h.refno, '8', i.seqno, i.ctno, b.seapartno, b.seapartdesc, p.dodt, p.vendno, c.unitdesc, isnull(i.qty, 0)
        FROM asgpini i INNER JOIN asgpinh p ON i.ctno = p.ctno INNER JOIN abaseapart b ON i.partno = b.seapartno
        INNER JOIN asgInstanth h ON h.refno = @refno1 LEFT OUTER JOIN abaunit c ON i.unit = c.unitno
        WHERE (h.fseapartno8 = '' OR b.seapartno >= h.fseapartno8) AND (h.tseapartno8 = '' OR b.seapartno <= h.tseapartno8)
          AND (h.vendno8 = '' OR p.vendno = h.vendno8)
          AND (h.fdate8 IS NULL OR p.dodt >= h.fdate8) AND (h.tdate8 IS NULL OR h.tdate8 < '1900-01-02' OR p.dodt <= h.tdate8)
          AND NOT EXISTS (SELECT m.seqno FROM asgInstantmaini m WHERE m.refno = h.refno AND m.instant = '8' AND m.pinseqno = i.seqno)
    END
    DELETE FROM asginstanttype WHERE refno = @refno1
    INSERT INTO asginstanttype(refno, seapartno, instant, weight3)
    SELECT refno, seapartno, instant, sum(weight3) FROM asgInstantmaini WHERE refno = @refno1
    GROUP BY refno, seapartno, instant
END
GO
