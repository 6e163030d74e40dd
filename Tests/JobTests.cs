using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using Entity;
using Server;
using Xunit;

namespace Tests
{
  public class JobTests : IClassFixture<HostFixture>
  {
    private readonly HostFixture _fixture;

    public JobTests(HostFixture fixture)
    {
      _fixture = fixture;
    }

    /// <summary>
    /// The bool goes to the remote DatasetServer constructor and picks binary or XML DataSet
    /// remoting format, as DatasetFormatFollowsConstructor checks.
    /// </summary>
    private IRemotingServer Dataset(bool binary) => _fixture.Activate<DatasetServer>(binary);
    private IRemotingServer Custom() => _fixture.Activate<CustomClassServer>();
    private static DataTable Table(object dataSet, OrderTables table) => ((DataSet)dataSet).Tables[table.ToString()];

    private static void AssertOrder(DataRow row, Order order)
    {
      object[] expected = { 1, 100, new DateTime(2003, 2, 11, 10, 30, 0) };
      Assert.Equal(expected, new[] { row[OrderColumns.Id.ToString()], row[OrderColumns.CustomerId.ToString()], row[OrderColumns.OrderDate.ToString()] });
      Assert.Equal(expected, new object[] { order.Id, order.CustomerId, order.OrderDate });
    }

    // the first two of order 1's three lines
    private static void AssertLines(DataTable table, OrderLines lines)
    {
      Assert.Equal(2, table.Rows.Count);
      Assert.Equal(2, lines.Count);
      // Order 2's line comes first in the data file, so this checks that the fetch filters by
      // order id rather than taking the first rows.
      Assert.All(table.Rows.Cast<DataRow>(), row => Assert.Equal(1, row[OrderLineColumns.OrderId.ToString()]));
      DataRow second = table.Rows[1];
      OrderLine[] all = lines.Cast<OrderLine>().ToArray();
      object[] expected = { 8, 3.99m, 10, "Second|with bar" };
      Assert.Equal(expected, new[] { second[OrderLineColumns.ProductId.ToString()], second[OrderLineColumns.PriceForEach.ToString()],
        second[OrderLineColumns.NoOfItems.ToString()], second[OrderLineColumns.Comment.ToString()] });
      Assert.Equal(expected, new object[] { all[1].ProductId, all[1].PriceForEach, all[1].NoOfItems, all[1].Comment });
      Assert.Equal(7, all[0].ProductId);
    }

    [Fact]
    public void HostPublishesBothServers()
    {
      Assert.Equal(new[] { "Channel registered...", "Classes registered..." }, _fixture.HostOutput);
      Assert.True(RemotingServices.IsTransparentProxy(Dataset(true)));
      Assert.True(RemotingServices.IsTransparentProxy(Custom()));
    }

    [Fact]
    public void FetchOrder()
    {
      AssertOrder(Table(Dataset(true).FetchOrder(1), OrderTables.Orders).Rows[0], (Order)Custom().FetchOrder(1));
    }

    [Fact]
    public void FetchOrderLinesStopsAtCount()
    {
      AssertLines(Table(Dataset(false).FetchOrderLines(1, 2), OrderTables.OrderLines), (OrderLines)Custom().FetchOrderLines(1, 2));
    }

    [Fact]
    public void FetchOrderAndLines()
    {
      object dataSet = Dataset(true).FetchOrderAndLines(1, 2);
      Order order = (Order)Custom().FetchOrderAndLines(1, 2);
      AssertOrder(Table(dataSet, OrderTables.Orders).Rows[0], order);
      AssertLines(Table(dataSet, OrderTables.OrderLines), order.Lines);
    }

    [Fact]
    public void DatasetFormatFollowsConstructor()
    {
      foreach (bool binary in new[] { true, false })
      {
        // Built with new rather than through the fixture's Activate, and all three fetches are
        // checked for both values of the flag.
        IRemotingServer server = new DatasetServer(binary);
        foreach (object dataSet in new[] { server.FetchOrder(1), server.FetchOrderLines(1, 1), server.FetchOrderAndLines(1, 1) })
          Assert.Equal(binary ? SerializationFormat.Binary : SerializationFormat.Xml, ((DataSet)dataSet).RemotingFormat);
      }
    }

    [Fact]
    public void MissingOrder()
    {
      // For a missing id the DataSet server returns an empty Orders table, while the custom server
      // throws.
      Assert.Equal(0, Table(Dataset(true).FetchOrder(99), OrderTables.Orders).Rows.Count);
      int connections = DatabaseConnections();
      // Repeating the failing calls means that a connection left open after each failure would
      // push the count above the baseline taken before the loop.
      for (int i = 0; i < 3; i++)
      {
        Assert.Throws<InvalidOperationException>(() => Custom().FetchOrder(99));
        Assert.Throws<InvalidOperationException>(() => Custom().FetchOrderAndLines(99, 1));
      }
      // a failed read gives its pooled connection back
      Assert.True(DatabaseConnections() <= connections);
    }

    // established TCP connections to the stand-in's port 1433 (0x0599)
    private static int DatabaseConnections() => File.ReadLines("/proc/net/tcp").Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
      .Count(f => f[2].EndsWith(":0599") && f[3] == "01");
  }
}
