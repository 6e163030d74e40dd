/*
 * Returns orders and lines as DataSets filled by SqlDataAdapter from the same DBHelper commands.
 * Before Fill, each method maps the adapter's default table names to Orders or OrderLines and
 * renames the underscored columns. The flag given to the constructor is stored once and decides
 * whether each returned DataSet is marked for binary remoting serialization.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Server.DB;

namespace Server
{
  public class DatasetServer : MarshalByRefObject, IRemotingServer
  {
    DBHelper _helper = new DBHelper();
    private bool _isBinary;
    public DatasetServer(bool IsBinarySerialze)
    {
      _isBinary = IsBinarySerialze;
    }
    public object FetchOrder(int id)
    {      
      DataSet dataSet = new DataSet();
      SqlDataAdapter da = new SqlDataAdapter(_helper.GetFetchOrderCommand(id));
      da.TableMappings.Add("Table", "Orders");
      da.TableMappings["Table"].ColumnMappings.Add("Customer_Id", "CustomerId");
      // Fill opens the command's closed connection itself and closes it again when done.
      da.Fill(dataSet);

      if (_isBinary)
      {
        // Binary RemotingFormat makes the DataSet serialize in binary instead of XML when it is
        // sent back to the caller.
        dataSet.RemotingFormat = SerializationFormat.Binary;
      }
      return dataSet;
    }
    public object FetchOrderLines(int id, int countOfRecords)
    {
      DataSet dataSet = new DataSet();
      SqlDataAdapter da = new SqlDataAdapter(_helper.GetFetchLinesCommand(id, countOfRecords));
      da.TableMappings.Add("Table", "OrderLines");
      da.TableMappings["Table"].ColumnMappings.Add("Orders_Id", "OrderId");
      da.TableMappings["Table"].ColumnMappings.Add("Product_Id", "ProductId");
      da.Fill(dataSet);

      if (_isBinary)
      {
        dataSet.RemotingFormat = SerializationFormat.Binary;
      }
      return dataSet;
    }
    public object FetchOrderAndLines(int id, int countOfRecords)
    {
      DataSet dataSet = new DataSet();
      SqlDataAdapter da = new SqlDataAdapter(_helper.GetFetchOrderAndLinesCommand(id, countOfRecords));
      da.TableMappings.Add("Table", "Orders");
      // Fill names successive result sets Table, Table1, and so on, so the first becomes Orders
      // and the second OrderLines.
      da.TableMappings.Add("Table1", "OrderLines");
      da.TableMappings["Table"].ColumnMappings.Add("Customer_Id", "CustomerId");
      da.TableMappings["Table1"].ColumnMappings.Add("Orders_Id", "OrderId");
      da.TableMappings["Table1"].ColumnMappings.Add("Product_Id", "ProductId");
      da.Fill(dataSet);

      if (_isBinary)
      {
        dataSet.RemotingFormat = SerializationFormat.Binary;
      }
      return dataSet;
    }
  }
}
