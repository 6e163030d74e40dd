using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Server.DB
{
  // Helper class used to this db layer and stored procedures to fetch Orders and OrderLines
  class DBHelper
  {
    #region Private Members
    private SqlConnection GetConnection()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      // pooling is enabled by default for SqlConnection
      // the login is the setting DBLogin in App.config (Server.exe.config)
      sb.Append(ConfigurationManager.AppSettings["DBLogin"]);
      sb.Append(@"initial catalog=VSLiveSF2003;");
      sb.Append(@"data source=127.0.0.1");
      return new SqlConnection(sb.ToString());
    }
    // Returned SqlCommand object with all properties set except for the 2nd parameter
    // (@count) for the stored procedure Order_FetchWithLines.
    private SqlCommand GetCommand(int id, string spName)
    {
      // Creates SqlCommand with connection object.
      // Connections are automatically closed in Fill method
      SqlCommand command = new SqlCommand(spName, GetConnection());
      command.CommandType = CommandType.StoredProcedure;
      IDataParameter param = new SqlParameter("@id", SqlDbType.Int);
      // Set value of parameters
      param.Value = id;
      // Add it to the command object
      command.Parameters.Add(param);
      return command;
    }
    #endregion

    #region Public Methods
    // Methods are used by both DatasetServer and CustomClassServer
    // Only one interface is required to set up the use of a given stored procedure.
    // have it work for both datasets and readers/objects.
    public SqlCommand GetFetchOrderCommand(int id)
    {
      return GetCommand(id, "Order_Fetch");
    }
    public SqlCommand GetFetchLinesCommand(int id, int countOfRecords)
    {
      SqlCommand command = GetCommand(id, "Order_FetchLines");
      // Set value for 2nd parameter
      IDataParameter param = new SqlParameter("@count", SqlDbType.Int);
      param.Value = countOfRecords;
      // Add it to the command object
      command.Parameters.Add(param);
      return command;
    }
    public SqlCommand GetFetchOrderAndLinesCommand(int id, int countOfRecords)
    {
      SqlCommand command = GetCommand(id, "Order_FetchWithLines");
      // Set value for 2nd parameter
      IDataParameter param = new SqlParameter("@count", SqlDbType.Int);
      param.Value = countOfRecords;
      // Add it to the command object
      command.Parameters.Add(param);
      return command;
    }
    #endregion
  }
}
