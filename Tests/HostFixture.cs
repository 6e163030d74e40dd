using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Tests
{
  // Starts the SQL Server stand-in on its own rows, then the host, and reaches it as a Remoting client.
  public class HostFixture : IDisposable
  {
    public readonly string[] HostOutput;
    private readonly string _data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly Process _sqlServer, _host;

    public HostFixture()
    {
      File.WriteAllLines(_data, new[] {
        "Orders|1|100|2003-02-11 10:30:00",
        "Orders|2|200|2003-02-12 16:05:00",
        "OrderLines|2|5|99.00|3|Other order",
        "OrderLines|1|7|12.50|2|First",
        "OrderLines|1|8|3.99|10|Second|with bar",
        "OrderLines|1|9|0.25|1|Third" });
      _sqlServer = Start("SqlServer.exe", _data);
      _sqlServer.StandardOutput.ReadLine();
      _host = Start("Server.exe", "");
      HostOutput = new[] { _host.StandardOutput.ReadLine(), _host.StandardOutput.ReadLine() };
      ChannelServices.RegisterChannel(new TcpChannel(0), false);
    }

    public T Activate<T>(params object[] args)
    {
      // The UrlAttribute has the object created on the host at this URL, and args are passed to
      // its constructor there.
      return (T)Activator.CreateInstance(typeof(T), args, new object[] { new UrlAttribute("tcp://localhost:8005/DatasetTestHost") });
    }

    private static Process Start(string exe, string args)
    {
      string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
      return Process.Start(new ProcessStartInfo("mono", "\"" + path + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true });
    }

    public void Dispose()
    {
      _host.Kill();
      _sqlServer.Kill();
      File.Delete(_data);
    }
  }
}
