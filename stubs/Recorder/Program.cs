// Stand-in for the recorder's /cgi-bin/stw.cgi, a device's: answers a POSTed GetBackup XML with
// one 32-byte record for each second from StartTime up to EndTime, each naming its second.
//   Recorder <port>
// Normal mode: a 232-byte leading block, the records, a 232-byte "STWX" header with the record
// count at offset 228. With DBIndex: the records, a 2048-byte "RIFF" header with DBIndex at offset 4.
// Both little-endian ints. A range that is empty, reversed or not a date gets no bytes.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
listener.Start();
Console.WriteLine("Recorder: listening on 127.0.0.1:" + args[0]);
while (true)
{
    HttpListenerContext context = listener.GetContext();
    if (context.Request.Url.AbsolutePath != "/cgi-bin/stw.cgi")
    {
        context.Response.StatusCode = 404;
    }
    else
    {
        byte[] reply = Backup(new StreamReader(context.Request.InputStream).ReadToEnd());
        Console.WriteLine("Recorder: answered " + reply.Length + " bytes");
        context.Response.OutputStream.Write(reply);
    }
    context.Response.Close();
}

static byte[] Backup(string body)
{
    XElement request;
    DateTime start, end;
    try
    {
        request = XElement.Parse(body);
        start = Time(request.Element("StartTime"));
        end = Time(request.Element("EndTime"));
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is System.Xml.XmlException)
    {
        return Array.Empty<byte>();
    }
    int count = (int)(end - start).TotalSeconds;
    if (count <= 0)
    {
        return Array.Empty<byte>();
    }
    var reply = new MemoryStream();
    XElement dbIndex = request.Element("DBIndex");
    if (dbIndex == null)
    {
        reply.Write(Block("SCD", 232));
    }
    for (int i = 0; i < count; i++)
    {
        reply.Write(Block(start.AddSeconds(i).ToString("yyyy-MM-dd HH:mm:ss"), 32));
    }
    byte[] header = Block(dbIndex == null ? "STWX" : "RIFF", dbIndex == null ? 232 : 2048);
    BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(dbIndex == null ? 228 : 4), dbIndex == null ? count : (int)dbIndex);
    reply.Write(header);
    return reply.ToArray();
}

static byte[] Block(string text, int size)
{
    byte[] block = new byte[size];
    Encoding.ASCII.GetBytes(text).CopyTo(block, 0);
    return block;
}

static DateTime Time(XElement time) => new DateTime((int)time.Element("Year"), (int)time.Element("Month"),
    (int)time.Element("Day"), (int)time.Element("Hour"), (int)time.Element("Min"), (int)time.Element("Sec"));
