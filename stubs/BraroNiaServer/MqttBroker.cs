// Stands in for the BraroNia push broker: a minimal MQTT broker (3.1.1 and 5) on loopback. Clients sign in with
// user id and session token, subscribe to exact topics and receive QoS 0 publishes; a second connection with the
// same client id takes the session over (MQTT 5 clients get reason "session taken over").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BraroNiaServer
{
    public class MqttBroker : IDisposable
    {
        private class Client
        {
            public TcpClient Tcp;
            public Stream Stream;
            public string Id;
            public int Level;
            public readonly HashSet<string> Topics = new HashSet<string>();
            public readonly object WriteLock = new object();
        }

        private readonly TcpListener _listener;
        private readonly Func<string, string, bool> _authenticate;
        private readonly List<Client> _clients = new List<Client>();
        private volatile bool _running = true;

        public string Url { get; }

        /// <summary>Every message published, by topic (tests check what was pushed).</summary>
        public readonly List<(string topic, string message)> Published = new List<(string, string)>();

        public MqttBroker(int port, Func<string, string, bool> authenticate)
        {
            _authenticate = authenticate;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Url = $"mqtt://127.0.0.1:{port}";
            Task.Run(Accept);
        }

        public int SubscriberCount(string topic)
        {
            lock (_clients) return _clients.Count(c => c.Topics.Contains(topic));
        }

        public void Publish(string topic, string message)
        {
            List<Client> targets;
            lock (_clients)
            {
                Published.Add((topic, message));
                targets = _clients.Where(c => c.Topics.Contains(topic)).ToList();
            }

            foreach (var c in targets)
            {
                var body = new List<byte>();
                WriteString(body, topic);
                if (c.Level >= 5) body.Add(0); // no properties
                body.AddRange(Encoding.UTF8.GetBytes(message ?? ""));
                Send(c, 0x30, body);
            }
        }

        private async Task Accept()
        {
            while (_running)
            {
                TcpClient tcp;
                try
                {
                    tcp = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Serve(new Client { Tcp = tcp, Stream = tcp.GetStream() }));
            }
        }

        private void Serve(Client c)
        {
            try
            {
                while (_running)
                {
                    var header = c.Stream.ReadByte();
                    if (header < 0) break;
                    var data = ReadExactly(c.Stream, ReadLength(c.Stream));
                    var type = header >> 4;
                    if (type == 1 && !OnConnect(c, data)) break;
                    if (type == 8) OnSubscribe(c, data);
                    if (type == 12) Send(c, 0xD0, new List<byte>());
                    if (type == 14) break;
                }
            }
            catch (Exception)
            {
                // connection lost
            }

            lock (_clients) _clients.Remove(c);
            c.Tcp.Close();
        }

        private bool OnConnect(Client c, byte[] d)
        {
            var i = 0;
            ReadString(d, ref i); // "MQTT"
            c.Level = d[i++];
            var flags = d[i++];
            i += 2; // keep alive
            if (c.Level >= 5) SkipProperties(d, ref i);
            c.Id = ReadString(d, ref i);
            if ((flags & 0x04) != 0)
            {
                if (c.Level >= 5) SkipProperties(d, ref i);
                ReadString(d, ref i);
                ReadString(d, ref i);
            }

            var user = (flags & 0x80) != 0 ? ReadString(d, ref i) : null;
            var password = (flags & 0x40) != 0 ? ReadString(d, ref i) : null;
            var ok = _authenticate(user, password);
            Send(c, 0x20, c.Level >= 5
                ? new List<byte> { 0, (byte)(ok ? 0x00 : 0x86), 0 }
                : new List<byte> { 0, (byte)(ok ? 0 : 4) });
            if (!ok) return false;
            List<Client> taken;
            lock (_clients)
            {
                taken = _clients.Where(o => o.Id == c.Id).ToList();
                _clients.RemoveAll(o => o.Id == c.Id);
                _clients.Add(c);
            }

            foreach (var old in taken)
            {
                if (old.Level >= 5) Send(old, 0xE0, new List<byte> { 0x8E, 0 }); // session taken over
                old.Tcp.Close();
            }

            return true;
        }

        private void OnSubscribe(Client c, byte[] d)
        {
            var i = 2; // packet id
            if (c.Level >= 5) SkipProperties(d, ref i);
            var granted = new List<byte> { d[0], d[1] };
            if (c.Level >= 5) granted.Add(0);
            while (i < d.Length)
            {
                var topic = ReadString(d, ref i);
                i++; // options
                lock (_clients) c.Topics.Add(topic);
                granted.Add(0);
            }

            Send(c, 0x90, granted);
        }

        private static void Send(Client c, int header, List<byte> body)
        {
            var packet = new List<byte> { (byte)header };
            var length = body.Count;
            do
            {
                var b = (byte)(length % 128);
                length /= 128;
                packet.Add(length > 0 ? (byte)(b | 0x80) : b);
            } while (length > 0);

            packet.AddRange(body);
            try
            {
                lock (c.WriteLock) c.Stream.Write(packet.ToArray(), 0, packet.Count);
            }
            catch (Exception)
            {
                // the client has gone
            }
        }

        private static int ReadLength(Stream s)
        {
            int value = 0, multiplier = 1, b;
            do
            {
                b = s.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                value += (b & 127) * multiplier;
                multiplier *= 128;
            } while ((b & 128) != 0);

            return value;
        }

        private static int ReadVarInt(byte[] d, ref int i)
        {
            int value = 0, multiplier = 1, b;
            do
            {
                b = d[i++];
                value += (b & 127) * multiplier;
                multiplier *= 128;
            } while ((b & 128) != 0);

            return value;
        }

        private static void SkipProperties(byte[] d, ref int i)
        {
            var length = ReadVarInt(d, ref i);
            i += length;
        }

        private static byte[] ReadExactly(Stream s, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = s.Read(buffer, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }

            return buffer;
        }

        private static string ReadString(byte[] d, ref int i)
        {
            var length = (d[i] << 8) | d[i + 1];
            var text = Encoding.UTF8.GetString(d, i + 2, length);
            i += 2 + length;
            return text;
        }

        private static void WriteString(List<byte> body, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            body.Add((byte)(bytes.Length >> 8));
            body.Add((byte)(bytes.Length & 0xFF));
            body.AddRange(bytes);
        }

        public void Dispose()
        {
            _running = false;
            _listener.Stop();
            lock (_clients)
            {
                foreach (var c in _clients) c.Tcp.Close();
                _clients.Clear();
            }
        }
    }
}
