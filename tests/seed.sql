-- The few rows the tests need: contacts in branches 1 to 3, two group types, today's positions.
DELETE FROM tbl_master_groupmaster;
DELETE FROM tbl_trans_group;
DELETE FROM tbl_master_contact;
DELETE FROM tbl_trans_foposition;
DELETE FROM tbl_trans_exportfiles;
INSERT INTO tbl_master_groupmaster VALUES (1, 'Family'), (2, 'Family'), (3, 'Dealer'), (4, 'Empty');
INSERT INTO tbl_master_contact VALUES ('CL01', 1), ('CL02', 1), ('CL03', 2), ('CL04', 3), ('EM01', 1);
INSERT INTO tbl_trans_group VALUES ('CL01', 1), ('CL03', 2), ('CL04', 3), ('EM01', 3);
INSERT INTO tbl_trans_foposition VALUES
    (CURDATE(), 1, 'COR0001', 'CL01', 'NIFTY', 'FUT', '2026-12-31', 0, 10),
    (CURDATE(), 1, 'COR0001', 'CL01', 'BANKNIFTY', 'CE', '2026-12-31', 52000, 0),
    (CURDATE(), 1, 'COR0001', 'CL02', 'NIFTY', 'FUT', '2026-12-31', 0, -5),
    (CURDATE(), 1, 'COR0001', 'CL03', 'NIFTY', 'PE', '2026-12-31', 24000, 4),
    (CURDATE(), 1, 'COR0001', 'CL04', 'BANKNIFTY', 'FUT', '2026-12-31', 0, 2),
    (CURDATE(), 1, 'COR0001', 'EM01', 'NIFTY', 'FUT', '2026-12-31', 0, 7);
