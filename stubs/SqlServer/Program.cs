// Stand-in for SQL Server, not a database: answers the three procedures of
// Server/src/DB/VSLiveSF2003.sql over TDS on 127.0.0.1:1433, from the rows of the text file
// named as its first argument. Any login is accepted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
  class Program
  {
    const byte Int = 0x38, DateTime1900 = 0x3D, Money = 0x3C, NVarChar = 0xE7;
    static readonly string[] OrderNames = { "Id", "Customer_Id", "OrderDate" };
    static readonly byte[] OrderTypes = { Int, Int, DateTime1900 };
    static readonly string[] LineNames = { "Orders_Id", "Product_Id", "PriceForEach", "NoOfItems", "Comment" };
    static readonly byte[] LineTypes = { Int, Int, Money, Int, NVarChar };
    static List<object[]> _orders = new List<object[]>(), _lines = new List<object[]>();

    static void Main(string[] args)
    {
      CultureInfo culture = CultureInfo.InvariantCulture;
      foreach (string line in File.ReadAllLines(args[0]))
      {
        string[] f = line.Split(new[] { '|' }, 6);
        if (f[0] == "Orders")
          _orders.Add(new object[] { int.Parse(f[1]), int.Parse(f[2]), DateTime.ParseExact(f[3], "yyyy-MM-dd HH:mm:ss", culture) });
        else if (f[0] == "OrderLines")
          _lines.Add(new object[] { int.Parse(f[1]), int.Parse(f[2]), decimal.Parse(f[3], culture), int.Parse(f[4]), f[5] });
      }
      TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
      listener.Start();
      Console.WriteLine("Listening on 127.0.0.1:1433...");
      while (true)
      {
        TcpClient client = listener.AcceptTcpClient();
        new Thread(() => Serve(client)) { IsBackground = true }.Start();
      }
    }

    static void Serve(TcpClient client)
    {
      try
      {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
          byte[] header = new byte[8], message;
          while ((message = ReadMessage(stream, header)) != null)
          {
            // Only prelogin, login and RPC messages get a reply here; any other message, such as a
            // SQL batch, is read and dropped without an answer, whereas SQL Server answers every
            // request.
            byte type = header[0];
            if (type == 0x12) // PRELOGIN: VERSION, ENCRYPTION not supported
              Send(stream, new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0x10, 0, 0, 0, 2 });
            else if (type == 0x10)
              Send(stream, LoginAck());
            else if (type == 0x03)
              Send(stream, Rpc(message));
          }
        }
      }
      catch (IOException) { }
    }

    static byte[] ReadMessage(Stream stream, byte[] header)
    {
      MemoryStream message = new MemoryStream();
      do
      {
        if (!ReadFull(stream, header)) return null;
        byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
        if (!ReadFull(stream, body)) return null;
        message.Write(body, 0, body.Length);
      } while ((header[1] & 0x01) == 0);
      return message.ToArray();
    }

    static bool ReadFull(Stream stream, byte[] buffer)
    {
      for (int read = 0, n; read < buffer.Length; read += n)
        if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
      return true;
    }

    static void Send(Stream stream, byte[] data)
    {
      int length = data.Length + 8;
      // Each reply goes out as one packet marked end-of-message with a 16-bit length, whereas SQL
      // Server splits replies larger than the negotiated packet size across several packets.
      stream.Write(new byte[] { 0x04, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 }, 0, 8);
      stream.Write(data, 0, data.Length);
    }

    static byte[] LoginAck()
    {
      BinaryWriter w = new BinaryWriter(new MemoryStream());
      byte[] name = Encoding.Unicode.GetBytes("SqlServer");
      w.Write((byte)0xAD);
      w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
      w.Write(new byte[] { 0x01, 0x74, 0, 0, 4, (byte)(name.Length / 2) });
      w.Write(name);
      w.Write(new byte[] { 16, 0, 0x10, 0 });
      Done(w, 0xFD, 0, 0, 0);
      return ((MemoryStream)w.BaseStream).ToArray();
    }

    // ALL_HEADERS, procedure name, option flags, then INTN parameters
    static byte[] Rpc(byte[] m)
    {
      int p = BitConverter.ToInt32(m, 0);
      string proc = Encoding.Unicode.GetString(m, p + 2, BitConverter.ToUInt16(m, p) * 2);
      p += 2 + proc.Length * 2 + 2;
      Dictionary<string, int> args = new Dictionary<string, int>();
      while (p < m.Length)
      {
        string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
        p += 1 + m[p] * 2 + 3;
        args[name] = BitConverter.ToInt32(m, p + 1);
        p += 1 + m[p];
      }
      BinaryWriter w = new BinaryWriter(new MemoryStream());
      int id = args["@id"];
      // A procedure name other than these three yields no result set and no error, only the return
      // status, whereas SQL Server reports an error for an unknown procedure.
      if (proc == "Order_Fetch" || proc == "Order_FetchWithLines")
        ResultSet(w, OrderNames, OrderTypes, _orders.Where(o => (int)o[0] == id));
      if (proc == "Order_FetchLines" || proc == "Order_FetchWithLines")
        ResultSet(w, LineNames, LineTypes, _lines.Where(l => (int)l[0] == id).Take(args["@count"]));
      w.Write((byte)0x79);
      w.Write(0);
      Done(w, 0xFE, 0, 0xE0, 0);
      return ((MemoryStream)w.BaseStream).ToArray();
    }

    static void ResultSet(BinaryWriter w, string[] names, byte[] types, IEnumerable<object[]> rows)
    {
      w.Write((byte)0x81);
      w.Write((ushort)names.Length);
      for (int i = 0; i < names.Length; i++)
      {
        w.Write(0);
        w.Write((ushort)(types[i] == NVarChar ? 1 : 0));
        w.Write(types[i]);
        if (types[i] == NVarChar)
          w.Write(new byte[] { 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 }); // 8000 bytes, collation
        w.Write((byte)names[i].Length);
        w.Write(Encoding.Unicode.GetBytes(names[i]));
      }
      long count = 0;
      foreach (object[] row in rows)
      {
        w.Write((byte)0xD1);
        foreach (object value in row)
        {
          if (value is int)
            w.Write((int)value);
          else if (value is DateTime)
          {
            DateTime date = (DateTime)value;
            w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
            w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
          }
          else if (value is decimal)
          {
            long money = (long)((decimal)value * 10000);
            w.Write((int)(money >> 32));
            w.Write((uint)money);
          }
          else
          {
            byte[] text = Encoding.Unicode.GetBytes((string)value);
            w.Write((ushort)text.Length);
            w.Write(text);
          }
        }
        count++;
      }
      Done(w, 0xFF, 0x11, 0xC1, count);
    }

    static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
    {
      w.Write(token);
      w.Write(status);
      w.Write(command);
      w.Write(count);
    }
  }
}
