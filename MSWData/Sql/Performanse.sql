-- Stored procedures read by the Performanse screen. Each returns one row per worker, computed
-- from LogAktivnosti (finished work only, tkraj set) and the type of the station where the work
-- was done (Stanice.tipStanice: STN station, MTS mobile terminal). The column order is the one
-- the screen's loaders read; column 0 names the activity, column 1 is the worker (uID) and
-- column 2 the time online in seconds.
-- Run it against the program's database: sqlcmd -S localhost -d MSW -i Performanse.sql

CREATE OR ALTER PROCEDURE dbo.MSW_SP_LoadUlaganjaStanice
    @PocetnoVreme DATETIME,
    @KrajVreme DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    -- 3 lines, 4 documents, 5 picks, 6 mass
    SELECT 'Prijem na stanicama' AS aktivnost, l.uID,
           SUM(CAST(DATEDIFF(SECOND, l.tpocetak, l.tkraj) AS BIGINT)) AS vreme,
           COUNT(*) AS linije, COUNT(DISTINCT l.dokument) AS dokumenti,
           SUM(l.kolicina) AS pikovi, SUM(l.masa) AS masa
    FROM dbo.LogAktivnosti l
    JOIN dbo.Stanice s ON s.stnID = l.stnID
    WHERE l.modul = 'Prijem' AND s.tipStanice = 'STN' AND l.tkraj IS NOT NULL
      AND l.tpocetak BETWEEN @PocetnoVreme AND @KrajVreme
    GROUP BY l.uID;
END
GO

CREATE OR ALTER PROCEDURE dbo.MSW_SP_LoadUlaganjeMobOk
    @PocetnoVreme DATETIME,
    @KrajVreme DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    -- Receipt on mobile terminals where the done quantity equals the assigned one.
    -- 3 lines, 4 documents, 5 picks, 6 mass
    SELECT 'Prijem na terminalima - ispravno' AS aktivnost, l.uID,
           SUM(CAST(DATEDIFF(SECOND, l.tpocetak, l.tkraj) AS BIGINT)) AS vreme,
           COUNT(*) AS linije, COUNT(DISTINCT l.dokument) AS dokumenti,
           SUM(l.kolicina) AS pikovi, SUM(l.masa) AS masa
    FROM dbo.LogAktivnosti l
    JOIN dbo.Stanice s ON s.stnID = l.stnID
    WHERE l.modul = 'Prijem' AND s.tipStanice = 'MTS' AND l.tkraj IS NOT NULL
      AND l.kolicina = l.zadato
      AND l.tpocetak BETWEEN @PocetnoVreme AND @KrajVreme
    GROUP BY l.uID;
END
GO

CREATE OR ALTER PROCEDURE dbo.MSW_SP_LoadUlaganjeMobManjak
    @p__linq__0 DATETIME,
    @p__linq__1 DATETIME,
    @p__linq__2 DATETIME,
    @p__linq__3 DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    -- Receipt on mobile terminals where less was done than assigned.
    -- The work starts (0, 1) and ends (2, 3) within the range. 3 lines, 4 picks, 5 documents, 6 mass
    SELECT 'Prijem na terminalima - manjak' AS aktivnost, l.uID,
           SUM(CAST(DATEDIFF(SECOND, l.tpocetak, l.tkraj) AS BIGINT)) AS vreme,
           COUNT(*) AS linije, SUM(l.kolicina) AS pikovi,
           COUNT(DISTINCT l.dokument) AS dokumenti, SUM(l.masa) AS masa
    FROM dbo.LogAktivnosti l
    JOIN dbo.Stanice s ON s.stnID = l.stnID
    WHERE l.modul = 'Prijem' AND s.tipStanice = 'MTS'
      AND l.kolicina < l.zadato
      AND l.tpocetak BETWEEN @p__linq__0 AND @p__linq__1
      AND l.tkraj BETWEEN @p__linq__2 AND @p__linq__3
    GROUP BY l.uID;
END
GO

CREATE OR ALTER PROCEDURE dbo.MSW_SP_LoadUlaganjeMobVisak
    @p__linq__0 DATETIME,
    @p__linq__1 DATETIME,
    @p__linq__2 DATETIME,
    @p__linq__3 DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    -- Receipt on mobile terminals where more was done than assigned; columns as in the shortage.
    SELECT 'Prijem na terminalima - višak' AS aktivnost, l.uID,
           SUM(CAST(DATEDIFF(SECOND, l.tpocetak, l.tkraj) AS BIGINT)) AS vreme,
           COUNT(*) AS linije, SUM(l.kolicina) AS pikovi,
           COUNT(DISTINCT l.dokument) AS dokumenti, SUM(l.masa) AS masa
    FROM dbo.LogAktivnosti l
    JOIN dbo.Stanice s ON s.stnID = l.stnID
    WHERE l.modul = 'Prijem' AND s.tipStanice = 'MTS'
      AND l.kolicina > l.zadato
      AND l.tpocetak BETWEEN @p__linq__0 AND @p__linq__1
      AND l.tkraj BETWEEN @p__linq__2 AND @p__linq__3
    GROUP BY l.uID;
END
GO

CREATE OR ALTER PROCEDURE dbo.MSW_SP_LoadIsporukaStanice
    @p__linq__0 DATETIME,
    @p__linq__1 DATETIME,
    @p__linq__2 DATETIME,
    @p__linq__3 DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    -- 3 lines, 4 picks done, 5 picks assigned, 6 documents, 7 mass done, 8 mass assigned
    SELECT 'Isporuka sa stanica' AS aktivnost, l.uID,
           SUM(CAST(DATEDIFF(SECOND, l.tpocetak, l.tkraj) AS BIGINT)) AS vreme,
           COUNT(*) AS linije, SUM(l.kolicina) AS pikovi, SUM(l.zadato) AS pikoviZadato,
           COUNT(DISTINCT l.dokument) AS dokumenti, SUM(l.masa) AS masa, SUM(l.zadatoMasa) AS masaZadato
    FROM dbo.LogAktivnosti l
    JOIN dbo.Stanice s ON s.stnID = l.stnID
    WHERE l.modul = 'Isporuka' AND s.tipStanice = 'STN'
      AND l.tpocetak BETWEEN @p__linq__0 AND @p__linq__1
      AND l.tkraj BETWEEN @p__linq__2 AND @p__linq__3
    GROUP BY l.uID;
END
GO

CREATE OR ALTER PROCEDURE dbo.MSW_SP_LoadIsporukaMob
    @p__linq__0 DATETIME,
    @p__linq__1 DATETIME,
    @p__linq__2 DATETIME,
    @p__linq__3 DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    -- Columns as in station dispatch.
    SELECT 'Isporuka sa terminala' AS aktivnost, l.uID,
           SUM(CAST(DATEDIFF(SECOND, l.tpocetak, l.tkraj) AS BIGINT)) AS vreme,
           COUNT(*) AS linije, SUM(l.kolicina) AS pikovi, SUM(l.zadato) AS pikoviZadato,
           COUNT(DISTINCT l.dokument) AS dokumenti, SUM(l.masa) AS masa, SUM(l.zadatoMasa) AS masaZadato
    FROM dbo.LogAktivnosti l
    JOIN dbo.Stanice s ON s.stnID = l.stnID
    WHERE l.modul = 'Isporuka' AND s.tipStanice = 'MTS'
      AND l.tpocetak BETWEEN @p__linq__0 AND @p__linq__1
      AND l.tkraj BETWEEN @p__linq__2 AND @p__linq__3
    GROUP BY l.uID;
END
GO

CREATE OR ALTER PROCEDURE dbo.MSW_SP_LoadPopisMob
    @p__linq__0 DATETIME,
    @p__linq__1 DATETIME,
    @p__linq__2 DATETIME,
    @p__linq__3 DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    -- 3 picks, 4 lines (not read by the screen), 5 mass
    SELECT 'Popis na terminalima' AS aktivnost, l.uID,
           SUM(CAST(DATEDIFF(SECOND, l.tpocetak, l.tkraj) AS BIGINT)) AS vreme,
           SUM(l.kolicina) AS pikovi, COUNT(*) AS linije, SUM(l.masa) AS masa
    FROM dbo.LogAktivnosti l
    JOIN dbo.Stanice s ON s.stnID = l.stnID
    WHERE l.modul = 'Popis' AND s.tipStanice = 'MTS'
      AND l.tpocetak BETWEEN @p__linq__0 AND @p__linq__1
      AND l.tkraj BETWEEN @p__linq__2 AND @p__linq__3
    GROUP BY l.uID;
END
GO
