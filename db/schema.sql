-- MariaDB schema of the report: the tables and procedures that its jobs use.
CREATE TABLE IF NOT EXISTS tbl_master_groupmaster (
    gpm_id INT PRIMARY KEY,
    gpm_Type VARCHAR(50) NOT NULL
);
CREATE TABLE IF NOT EXISTS tbl_trans_group (
    grp_contactid VARCHAR(20) NOT NULL,
    grp_groupmaster INT NOT NULL
);
CREATE TABLE IF NOT EXISTS tbl_master_contact (
    cnt_internalId VARCHAR(20) PRIMARY KEY,
    cnt_branchid INT NOT NULL
);
-- The day's F&O positions: one row per client and contract (instrument FUT, CE or PE).
CREATE TABLE IF NOT EXISTS tbl_trans_foposition (
    pos_date DATE NOT NULL,
    pos_segment INT NOT NULL,
    pos_companyid VARCHAR(20) NOT NULL,
    pos_clientid VARCHAR(20) NOT NULL,
    pos_symbol VARCHAR(20) NOT NULL,
    pos_instrument VARCHAR(3) NOT NULL,
    pos_expiry DATE NOT NULL,
    pos_strike DECIMAL(12, 2) NOT NULL DEFAULT 0,
    pos_netqty INT NOT NULL
);
CREATE TABLE IF NOT EXISTS tbl_trans_exportfiles (
    ef_id INT AUTO_INCREMENT PRIMARY KEY,
    ef_segid INT NOT NULL,
    ef_type VARCHAR(50) NOT NULL,
    ef_name VARCHAR(100) NOT NULL,
    ef_userid VARCHAR(20),
    ef_batch INT NOT NULL,
    ef_path VARCHAR(200) NOT NULL,
    ef_created DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

-- Returns the header row (filename1, rowno: the next batch of that date) and then, only when there
-- are positions, the lines of the SPAN position file for the quoted, comma-separated ClientsID.
-- Check 'CHK' keeps only non-zero net positions.
DROP PROCEDURE IF EXISTS ExportPosition //
CREATE PROCEDURE ExportPosition(p_date DATE, p_segment INT, p_companyid VARCHAR(20),
    p_MasterSegment VARCHAR(20), p_ClientsID LONGTEXT, p_Check VARCHAR(10))
BEGIN
    DECLARE v_name VARCHAR(100) DEFAULT CONCAT('FOPOS_', DATE_FORMAT(p_date, '%Y%m%d'));
    DECLARE v_batch INT;
    SELECT COUNT(*) + 1 INTO v_batch FROM tbl_trans_exportfiles
        WHERE ef_type = 'FO Position XML' AND ef_segid = p_segment AND ef_name LIKE CONCAT(v_name, '\_%');
    SELECT CONCAT(v_name, '_', v_batch) AS filename1, v_batch AS rowno;

    DROP TEMPORARY TABLE IF EXISTS tmp_npe;
    CREATE TEMPORARY TABLE tmp_npe AS
        SELECT pos_clientid AS client, pos_symbol AS symbol, pos_instrument AS instrument,
               pos_expiry AS expiry, pos_strike AS strike, SUM(pos_netqty) AS net
        FROM tbl_trans_foposition
        WHERE pos_date = p_date AND pos_segment = p_segment AND pos_companyid = p_companyid
          AND FIND_IN_SET(CONCAT('''', pos_clientid, ''''), p_ClientsID) > 0
        GROUP BY pos_clientid, pos_symbol, pos_instrument, pos_expiry, pos_strike
        HAVING p_Check <> 'CHK' OR net <> 0;

    IF EXISTS (SELECT 1 FROM tmp_npe) THEN
        SELECT line FROM (
            SELECT 0 AS part, '' AS client, 0 AS n, '<?xml version="1.0"?>' AS line
            UNION ALL SELECT 0, '', 1, CONCAT('<posFile><created>', DATE_FORMAT(p_date, '%Y%m%d'), '</created><firm>', p_companyid, '</firm>')
            UNION ALL SELECT DISTINCT 1, client, 0, CONCAT('<portfolio><acct>', client, '</acct>') FROM tmp_npe
            UNION ALL SELECT 1, client, 1, CONCAT('<npe><pfCode>', symbol, '</pfCode><type>', instrument, '</type><exp>',
                DATE_FORMAT(expiry, '%Y%m%d'), '</exp><k>', strike, '</k><net>', net, '</net></npe>') FROM tmp_npe
            UNION ALL SELECT DISTINCT 1, client, 2, '</portfolio>' FROM tmp_npe
            UNION ALL SELECT 2, '', 0, '</posFile>'
        ) file_lines
        ORDER BY part, client, n, line;
    END IF;
    DROP TEMPORARY TABLE tmp_npe;
END //

DROP PROCEDURE IF EXISTS sp_Insert_ExportFiles //
CREATE PROCEDURE sp_Insert_ExportFiles(p_segid INT, p_file_type VARCHAR(50), p_file_name VARCHAR(100),
    p_userid VARCHAR(20), p_batch_number INT, p_file_path VARCHAR(200))
BEGIN
    INSERT INTO tbl_trans_exportfiles (ef_segid, ef_type, ef_name, ef_userid, ef_batch, ef_path)
        VALUES (p_segid, p_file_type, p_file_name, p_userid, p_batch_number, p_file_path);
END //

DELIMITER ;
