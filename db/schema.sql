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
    @fcode_name nvarchar(200) = NULL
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
