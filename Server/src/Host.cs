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
      IChannel chnl = new TcpChannel(8005); // TCP Binary
      ChannelServices.RegisterChannel(chnl);
      Console.WriteLine("Channel registered...");

      RemotingConfiguration.ApplicationName = "DatasetTestHost";
      Type type1 = typeof(Server.DatasetServer);
      Type type2 = typeof(CustomClassServer);
      RemotingConfiguration.RegisterActivatedServiceType(type1);
      RemotingConfiguration.RegisterActivatedServiceType(type2);
      Console.WriteLine("Classes registered...");
      System.Threading.Thread.Sleep(-1);
    }
  }
}
