CREATE PROCEDURE dbo.CustomersByStatus (@status System.String) AS
  SELECT ID, NAME FROM CUS_DATA_CUSTOMERS WHERE STATUS = @status;
CREATE PROCEDURE OrdersOver (@amount System.Decimal) AS
  SELECT * FROM ORD_DATA_ORDERS WHERE AMOUNT > @amount
