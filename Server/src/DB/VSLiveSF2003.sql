-- Database VSLiveSF2003: the tables and the three stored procedures that DBHelper calls.
CREATE DATABASE VSLiveSF2003
GO
USE VSLiveSF2003
GO
CREATE TABLE Orders (
  Id int NOT NULL PRIMARY KEY,
  Customer_Id int NOT NULL,
  OrderDate datetime NOT NULL
)
GO
CREATE TABLE OrderLines (
  Orders_Id int NOT NULL REFERENCES Orders (Id),
  Product_Id int NOT NULL,
  PriceForEach money NOT NULL,
  NoOfItems int NOT NULL,
  Comment nvarchar(4000) NOT NULL
)
GO
CREATE PROCEDURE Order_Fetch @id int AS
  SELECT Id, Customer_Id, OrderDate FROM Orders WHERE Id = @id
GO
CREATE PROCEDURE Order_FetchLines @id int, @count int AS
  SELECT TOP (@count) Orders_Id, Product_Id, PriceForEach, NoOfItems, Comment
  FROM OrderLines WHERE Orders_Id = @id
GO
-- Two result sets: the order, then at most @count of its lines
CREATE PROCEDURE Order_FetchWithLines @id int, @count int AS
  EXEC Order_Fetch @id
  EXEC Order_FetchLines @id, @count
GO
