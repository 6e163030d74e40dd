/*
 * Hosts both server classes over .NET Remoting on TCP port 8005 as client-activated types under
 * the application name DatasetTestHost, then blocks forever so the process keeps serving.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Server
{
  class Host
  {
    public static void Main()
    {
      ChannelServices.RegisterChannel(new TcpChannel(8005)); // TCP Binary
      Console.WriteLine("Channel registered...");

      RemotingConfiguration.ApplicationName = "DatasetTestHost";
      RemotingConfiguration.RegisterActivatedServiceType(typeof(DatasetServer));
      RemotingConfiguration.RegisterActivatedServiceType(typeof(CustomClassServer));
      Console.WriteLine("Classes registered...");
      System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }
  }
}
