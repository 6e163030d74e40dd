/*
 * Serves orders and their lines as entity objects built from SqlDataReader rows. Each interface
 * method calls a private wrapper, which gets a stored-procedure command from DBHelper, opens that
 * command's connection and returns a reader tied to it. The method copies columns by ordinal,
 * using casts of OrderColumns and OrderLineColumns, then closes the reader in a finally block,
 * which also closes the connection.
 */
using System;
using System.Data.SqlClient;
using Server.DB;
using Entity;

namespace Server
{
  public class CustomClassServer : MarshalByRefObject, IRemotingServer
  {
    private DBHelper _helper = new DBHelper();
    
    private SqlDataReader FetchDataViaReader(int id, SqlCommand cmd)
    {
      // don't use "using here..."      
      cmd.Connection.Open();
      // CloseConnection ties the connection's lifetime to the reader, so the caller's
      // reader.Close() closes it too; the connection must stay open here until the reader is
      // consumed.
      return cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
    }
    private SqlDataReader FetchOrderViaReader(int id)
    {
      return FetchDataViaReader(id,_helper.GetFetchOrderCommand(id));
    }
    private SqlDataReader FetchLinesViaReader(int id, int countOfRecords)
    {
      return FetchDataViaReader(id,_helper.GetFetchLinesCommand(id, countOfRecords));
    }
    private SqlDataReader FetchOrderAndLinesViaReader(int id, int countOfRecords)
    {
      return FetchDataViaReader(id, _helper.GetFetchOrderAndLinesCommand(id, countOfRecords));
    }
    #region IRemotingServer Members
    object IRemotingServer.FetchOrder(int id)
    {
      SqlDataReader reader = FetchOrderViaReader(id);
      Order order = new Order();
      try
      {
        reader.Read();
        order.Id = reader.GetInt32((int)OrderColumns.Id);
        order.CustomerId = reader.GetInt32((int)OrderColumns.CustomerId);
        order.OrderDate = reader.GetDateTime((int)OrderColumns.OrderDate);
      }
      finally
      {
        // Closing in finally releases the connection even when a Get call throws partway through
        // the row.
        reader.Close();
      }
      return order;
    }
    object IRemotingServer.FetchOrderLines(int id, int countOfRecords)
    {
      SqlDataReader reader = FetchLinesViaReader(id, countOfRecords);
      OrderLines lines = new OrderLines();
      try
      {
        while (reader.Read())
        {
          OrderLine line = new OrderLine();
          line.ProductId = reader.GetInt32((int)OrderLineColumns.ProductId);
          // The price is read as SqlMoney and converted, so PriceForEach holds a plain decimal.
          line.PriceForEach = reader.GetSqlMoney((int)OrderLineColumns.PriceForEach).ToDecimal();
          line.NoOfItems = reader.GetInt32((int)OrderLineColumns.NoOfItems);
          line.Comment = reader.GetString((int)OrderLineColumns.Comment);
          lines.Add(line);
        }
      }
      finally
      {
        reader.Close();
      }
      return lines;
    }
    /// <summary>
    /// Unlike the other two members, this one is public rather than an explicit interface
    /// implementation, so it can also be called through a CustomClassServer reference.
    /// </summary>
    public object FetchOrderAndLines(int id, int countOfRecords)
    {
      // code that reads data.  One result set
      // for Order, the second result set
      // is for the corresponding lines

      SqlDataReader reader = FetchOrderAndLinesViaReader(id, countOfRecords);
      Order order = new Order();
      try
      {
        reader.Read();
        order.Id = reader.GetInt32((int)OrderColumns.Id);
        order.CustomerId = reader.GetInt32((int)OrderColumns.CustomerId);
        order.OrderDate = reader.GetDateTime((int)OrderColumns.OrderDate);
        // next result set for line items
        reader.NextResult();
        while (reader.Read())
        {
          Entity.OrderLine line = new Entity.OrderLine();
          line.ProductId = reader.GetInt32((int)OrderLineColumns.ProductId);
          line.PriceForEach = reader.GetSqlMoney((int)OrderLineColumns.PriceForEach).ToDecimal();
          line.NoOfItems = reader.GetInt32((int)OrderLineColumns.NoOfItems);
          line.Comment = reader.GetString((int)OrderLineColumns.Comment);
          order.Lines.Add(line);
        }
      }
      finally
      {
        reader.Close();
      }
      return order;
    }
    #endregion
  }
}
