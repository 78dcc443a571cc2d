// A stand-in for SQL Server, not SQL Server: it speaks the TDS that System.Data.SqlClient sends for this
// library on 127.0.0.1 and runs each statement, as sent, on one in-memory SQLite database.
// Usage: SqlServer PORT [FILE.sql ...]
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

var db = new SqliteConnection("Data Source=:memory:");
db.Open();
foreach (var file in args.Skip(1)) new SqliteCommand(File.ReadAllText(file), db).ExecuteNonQuery();
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client.GetStream())).Start();
}

void Serve(Stream s)
{
    try
    {
        while (true)
        {
            var (type, m) = Receive(s);
            var o = new MemoryStream();
            var w = new BinaryWriter(o, Encoding.Unicode);
            if (type == 0x12) w.Write(new byte[] { 1, 0, 6, 0, 1, 0xFF, 2 }); // PRELOGIN: encryption not supported
            else if (type == 0x10)
            {
                // LOGIN7: default collation, LOGINACK (TDS 7.4, server version 8.0), DONE
                w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0, 0xAD, 12, 0, 1, 0x74, 0, 0, 4, 1, (byte)'S', 0, 8, 0, 0, 0 });
                Done(w, 0, 0, 0);
            }
            else lock (db) Run(type == 1, m, w);
            var reply = o.ToArray();
            if (type != 0x12) reply[^12] &= 0xFE; // the last DONE ends the reply
            Send(s, reply);
        }
    }
    catch (IOException) { } // the client closed the connection
}

(int, byte[]) Receive(Stream s)
{
    var m = new MemoryStream();
    var h = new byte[8];
    do
    {
        s.ReadExactly(h);
        var body = new byte[(h[2] << 8 | h[3]) - 8];
        s.ReadExactly(body);
        m.Write(body);
    } while ((h[1] & 1) == 0);
    return (h[0], m.ToArray());
}

void Send(Stream s, byte[] d)
{
    for (int i = 0, id = 1; ; i += 4088, id++)
    {
        int n = Math.Min(4088, d.Length - i);
        bool last = i + n == d.Length;
        s.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id, 0 });
        s.Write(d, i, n);
        if (last) return;
    }
}

// An SQL batch, or RPC calls of sp_executesql separated by 0xFF: @stmt, @params, then the values.
void Run(bool batch, byte[] m, BinaryWriter w)
{
    var r = new BinaryReader(new MemoryStream(m), Encoding.Unicode);
    var end = m.Length;
    r.BaseStream.Position = r.ReadInt32(); // skip ALL_HEADERS
    if (batch)
    {
        Execute(new SqliteCommand(new string(r.ReadChars((int)(end - r.BaseStream.Position) / 2)), db), w);
        return;
    }
    while (r.BaseStream.Position < end)
    {
        r.ReadBytes(6); // 0xFFFF, proc id 10 (sp_executesql), option flags
        var c = new SqliteCommand(null, db);
        for (int i = 0; r.BaseStream.Position < end && m[r.BaseStream.Position] != 0xFF; i++)
        {
            var name = new string(r.ReadChars(r.ReadByte()));
            r.ReadByte(); // status flags
            var value = Value(r);
            if (i == 0) c.CommandText = (string)value;
            else if (i > 1) c.Parameters.AddWithValue(name, value);
        }
        if (r.BaseStream.Position < end) r.ReadByte();
        if (!Execute(c, w)) return;
    }
}

object Value(BinaryReader r)
{
    if (r.ReadByte() == 0x26) // INTN
    {
        r.ReadByte();
        return r.ReadByte() == 0 ? DBNull.Value : r.ReadInt32();
    }
    r.ReadBytes(7); // NVARCHAR: max length, collation
    var length = r.ReadUInt16();
    return length == 0xFFFF ? DBNull.Value : new string(r.ReadChars(length / 2));
}

bool Execute(SqliteCommand c, BinaryWriter w)
{
    try
    {
        using var reader = c.ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        int n = reader.FieldCount;
        if (n == 0)
        {
            Done(w, 0x10, 0xC3, reader.RecordsAffected);
            return true;
        }
        // COLMETADATA: integer columns as bigint, all else as nvarchar
        var number = Enumerable.Range(0, n).Select(i => rows.Select(x => x[i]).FirstOrDefault(v => v is not DBNull) is long).ToArray();
        w.Write((byte)0x81);
        w.Write((short)n);
        for (int i = 0; i < n; i++)
        {
            w.Write(0);
            w.Write((short)1);
            w.Write(number[i] ? new byte[] { 0x26, 8 } : new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
            w.Write((byte)reader.GetName(i).Length);
            w.Write(reader.GetName(i).ToCharArray());
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < n; i++)
            {
                if (number[i] && row[i] is long l)
                {
                    w.Write((byte)8);
                    w.Write(l);
                }
                else if (number[i]) w.Write((byte)0);
                else if (row[i] is DBNull) w.Write((ushort)0xFFFF);
                else
                {
                    var text = row[i].ToString()!;
                    w.Write((short)(text.Length * 2));
                    w.Write(text.ToCharArray());
                }
            }
        }
        Done(w, 0x10, 0xC1, rows.Count);
        return true;
    }
    catch (SqliteException e)
    {
        w.Write((byte)0xAA); // ERROR, then DONE with the error bit
        w.Write((short)(14 + e.Message.Length * 2));
        w.Write(50000);
        w.Write((short)0x1001); // state 1, class 16
        w.Write((short)e.Message.Length);
        w.Write(e.Message.ToCharArray());
        w.Write(new byte[6]);
        Done(w, 2, 0, 0);
        return false;
    }
}

void Done(BinaryWriter w, int status, int command, long count)
{
    w.Write((byte)0xFD);
    w.Write((short)(status | 1)); // more follows, until Serve clears it on the last
    w.Write((short)command);
    w.Write(count);
}
