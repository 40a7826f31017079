-- Stand-in data for a try: two clients (C1 an OdinUser on an integrated manager, C2 not), C3 with no funds rows,
-- products with 7 and 8 among them, banks and accounts, a manager whose service runs.
USE webadmin;
INSERT INTO tblUser VALUES ('C1', 'G1', '127.0.0.1', '10.1', 1, 1, 'D1', 'GC1'), ('C2', 'G1', '127.0.0.1', '9.0', 0, 0, 'D2', 'GC1'),
    ('C3', 'G2', '127.0.0.1', '9.0', 0, 0, 'D3', 'GC2');
INSERT INTO tblManager VALUES ('127.0.0.1', 'DLR1', 0);
INSERT INTO tblUserBank VALUES ('C1', 'G1', 'HDFC', 'HDFC Bank', '50100001', 'CUST1', 1, 1), ('C1', 'G1', 'HDFC', 'HDFC Bank', '50100002', 'CUST1', 1, 0),
    ('C1', 'G1', 'ICICI', 'ICICI Bank', '60200001', 'CUST2', 1, 0), ('C1', 'G1', 'AXIS', 'Axis Bank', '70300001', 'CUST3', 0, 0),
    ('C2', 'G1', 'ICICI', 'ICICI Bank', '60200009', 'CUST9', 1, 1), ('C2', 'G1', 'SBI', 'State Bank', '80400009', 'CUST9', 1, 0),
    ('C3', 'G2', 'SBI', 'State Bank', '80400003', 'CUST4', 1, 0);
INSERT INTO tblUserBankTemplate VALUES ('C2', 'G1', '''SBI''');

USE pgw;
INSERT INTO tblPGProductMaster VALUES (1, 'Trading', ''), (2, 'Mutual Fund', ''), (3, 'IPO', '00:00'), (7, 'Wallet', ''), (8, 'Bonds', '');
INSERT INTO tblPGPeriodicity VALUES (1, 'Equity'), (2, 'Derivatives'), (4, 'Commodity');
INSERT INTO tblPGProductPeriodicity VALUES (1, 1), (2, 1), (3, 1);
INSERT INTO tblPGBankProductMapping VALUES ('1', 'HDFC', 'HDFC', 'HDFC Bank'), ('1', 'ICICI', 'ICICI', 'ICICI Bank'), ('1', 'SBI', 'SBI', 'State Bank'),
    ('1', 'AXIS', 'AXIS', 'Axis Bank'), ('2', 'HDFC', 'HDFC', 'HDFC Bank'), ('7', 'ICICI', 'ICICI', 'ICICI Bank'), ('7', 'SBI', 'SBI', 'State Bank');
INSERT INTO tblPGPrioritySettings VALUES (1, 1), (2, 2), (3, 3);
INSERT INTO tblPGProductBalance VALUES ('C1', 'G1', 7, 500000), ('C1', 'G1', 8, 250000), ('C2', 'G1', 7, 300000);

USE om;
INSERT INTO tblClientFunds VALUES ('C1', 'G1', 1, 'ADD', 'Deposit', 100000, 20000, 30000), ('C1', 'G1', 1, 'ADD', 'Adhoc Deposit', 5000, 0, 0),
    ('C1', 'G1', 2, 'ADD', 'Collateral Deposit', 25000, 0, 0), ('C1', 'G1', 1, 'LESS', 'Margin', 15000, 0, 0),
    ('C1', 'G1', 2, 'LESS', 'Mark to Market Profit/Loss', 2000, 0, 0), ('C1', 'G1', 1, 'LESS', 'Booked Profit/Loss', 3000, 0, 0),
    ('C2', 'G1', 1, 'ADD', 'Deposit', 40000, 5000, 8000), ('C2', 'G1', 1, 'LESS', 'Margin', 4000, 0, 0);
INSERT INTO tblMarketSegment VALUES (1, 1, 'NSE Cash'), (2, 7, 'All Exchanges');
