-- Sample rows for the SQL Server stand-in (runs here only).
INSERT INTO Dealers VALUES
    (1, 'F1234', 'Bayside Ford', 'F', 'USA'),
    (2, 'F2345', 'Hilltop Ford', 'F', 'USA'),
    (3, 'L3456', 'Lakeview Lincoln', 'L', 'USA'),
    (4, 'C4567', 'Metro Commercial Trucks', 'C', 'USA'),
    (5, 'L5678', 'Riverside Ford Lincoln', 'L', 'USA'),
    (5, 'F5678', 'Riverside Ford Lincoln', 'F', 'USA'),
    (6, 'F6789', 'Maple Leaf Ford', 'F', 'CAN'),
    (7, 'M7890', 'Anchor Fleet Services', 'M', 'USA');
GO
INSERT INTO Dealer VALUES
    (1, 'bayside', 'pw-bayside', 0),
    (2, 'hilltop', 'pw-hilltop', 0),
    (3, 'lakeview', 'pw-lakeview', 0),
    (4, 'metro', 'pw-metro', 1),
    (5, 'riverside', 'pw-riverside', 0),
    (6, 'mapleleaf', 'pw-mapleleaf', 0),
    (7, 'anchor', 'pw-anchor', 0);
GO
INSERT INTO Vehicle VALUES
    ('ESCAPE', 'ML-ESC', 'V001', 'FORD'),
    ('F-150', 'ML-F150-OLD', 'V002', 'FORD'),
    ('F-150', 'ML-F150', 'V003', 'FORD'),
    ('NAUTILUS', 'ML-NAU', 'V004', 'LINCOLN'),
    ('BRONCO', 'ML-BRONCO', 'V005', 'FORD');
GO
INSERT INTO Vehicle_OTD VALUES
    ('V001', 'ESCAPE HYBRID'),
    ('V001', 'ESCAPE ICE'),
    ('V003', 'F-150 4X4'),
    ('V004', 'NAUTILUS AWD'),
    ('V005', 'BRONCO 2DR');
GO
INSERT INTO IDP_Settings VALUES
    ('WbdoLauncher', 'SheetsApiUrl', 'http://127.0.0.1:8080/v4/spreadsheets'),
    ('WbdoLauncher', 'SpreadsheetId', 'idp-sheet'),
    ('WbdoLauncher', 'Range', 'IDP!A1:D'),
    ('WbdoLauncher', 'ApiKey', 'stand-in-key'),
    ('WbdoLauncher', 'DealerNameColumn', 'Dealer Name'),
    ('WbdoLauncher', 'Column:ConcID', 'Terminal ID'),
    ('WbdoLauncher', 'Column:ConcPW', 'Terminal Password');
GO
