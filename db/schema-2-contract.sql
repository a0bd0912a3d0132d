-- Out-processing contracts (SG_CT_OP, Vasgppout), their purchase-in documents (SG_CT_IP, Vasgpin) and
-- contract modification requests (SG_CT_MODREQ, Vasgppoutmodreq), with the archive of what a request
-- replaced. Loaded after schema.sql and schema-1-master.sql (abaseapart, abaunit, asgbomh, asgbomi).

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
