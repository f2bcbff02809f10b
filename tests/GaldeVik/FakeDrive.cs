using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GaldeVik.Communication;
using GaldeVik.Protocol;

namespace GaldeVik.Tests
{
    /// <summary>
    /// A drive on 127.0.0.1: takes each packet [node][len][items][crc], and answers it at once with
    /// one packet holding one item per request item it has an answer for, in request order.
    /// </summary>
    sealed class FakeDrive : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        Socket client;
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public volatile byte FirstNode;
        /// <summary>Data of the last request per id, and how many requests per id came.</summary>
        public readonly ConcurrentDictionary<byte, byte[]> Got = new ConcurrentDictionary<byte, byte[]>();
        public readonly ConcurrentDictionary<byte, int> Count = new ConcurrentDictionary<byte, int>();
        /// <summary>Reply data per id; a null result leaves the item out.</summary>
        public readonly ConcurrentDictionary<byte, Func<byte[], byte[]>> Replies = new ConcurrentDictionary<byte, Func<byte[], byte[]>>();
        /// <summary>Whole item bytes sent instead of the normal item for this id.</summary>
        public readonly ConcurrentDictionary<byte, byte[]> RawItem = new ConcurrentDictionary<byte, byte[]>();
        /// <summary>When it returns true the reply goes out with a wrong CRC.</summary>
        public Func<byte[], bool> BreakCrc = p => false;

        public FakeDrive()
        {
            Replies[CommandManual.id_readVerion] = d => BitConverter.GetBytes(0x12032105u).Concat(Encoding.ASCII.GetBytes("GV test\0")).ToArray();
            Replies[CommandManual.id_readCPUId] = d => BitConverter.GetBytes(0xC0FFEEu);
            Replies[CommandManual.id_readStatus] = d => Status(1500, 0x04);
            Replies[CommandManual.id_readErrorOccur] = d => new byte[] { 0 };
            listener.Start();
            new Thread(Run) { IsBackground = true }.Start();
        }

        public static byte[] Status(short setSpeedRaw, byte flags)
        {
            byte[] s = new byte[73];
            BitConverter.GetBytes(setSpeedRaw).CopyTo(s, 0);   // item bytes 3-4
            s[30] = flags;                                     // item byte 33
            return s;
        }

        static byte[] Item(byte id, byte[] data) => new byte[] { id, (byte)data.Length, (byte)(data.Length >> 8) }.Concat(data).ToArray();

        void Run()
        {
            try
            {
                client = listener.AcceptSocket();
                bool first = true;
                while (true)
                {
                    byte[] head = Read(3);
                    int len = BitConverter.ToUInt16(head, 1);
                    byte[] pack = head.Concat(Read(len - 3)).ToArray();
                    int crcAt = len - 2;
                    if (CRCCheck.CRC16Array(pack, crcAt) != BitConverter.ToUInt16(pack, crcAt))
                        crcAt = len - 3;    // padded: one byte after the CRC
                    if (CRCCheck.CRC16Array(pack, crcAt) != BitConverter.ToUInt16(pack, crcAt))
                        continue;
                    if (first) { FirstNode = pack[0]; first = false; }
                    List<byte> reply = new List<byte> { pack[0], 0, 0 };
                    for (int i = 3; i < crcAt; )
                    {
                        byte id = pack[i];
                        byte[] data = pack.Skip(i + 3).Take(BitConverter.ToUInt16(pack, i + 1)).ToArray();
                        i += 3 + data.Length;
                        Got[id] = data;
                        Count.AddOrUpdate(id, 1, (k, n) => n + 1);
                        if (RawItem.TryGetValue(id, out byte[] raw)) { reply.AddRange(raw); continue; }
                        byte[] answer = Replies.TryGetValue(id, out var f) ? f(data) : null;
                        if (answer != null) reply.AddRange(Item(id, answer));
                    }
                    int total = reply.Count + 2;
                    reply[1] = (byte)total; reply[2] = (byte)(total >> 8);
                    ushort crc = CRCCheck.CRC16Array(reply.ToArray(), reply.Count);
                    if (BreakCrc(pack)) crc ^= 0xFFFF;
                    reply.AddRange(BitConverter.GetBytes(crc));
                    client.Send(reply.ToArray());
                }
            }
            catch (Exception) { }
        }

        byte[] Read(int n)
        {
            byte[] buf = new byte[n];
            for (int got = 0; got < n; )
            {
                int r = client.Receive(buf, got, n - got, SocketFlags.None);
                if (r == 0) throw new SocketException();
                got += r;
            }
            return buf;
        }

        public void Dispose()
        {
            listener.Stop();
            client?.Close();
        }
    }

    /// <summary>
    /// The link as CommLayerMan.Start builds it: SocketConnData -> SocketCommHandler -> Communicator,
    /// with the protocol manager's pack, unpack and reset handlers.
    /// </summary>
    sealed class Link : IDisposable
    {
        public readonly ProtocolManager Pm = new ProtocolManager();
        public readonly Communicator Comm;
        public readonly ManualResetEventSlim Closed = new ManualResetEventSlim();
        readonly Dictionary<byte, int> seen = new Dictionary<byte, int>();

        public Link(FakeDrive drive, byte node = 2)
        {
            CommHandler handler = new SocketCommHandler(new SocketConnData("127.0.0.1", drive.Port, node));
            Comm = new Communicator(handler);
            Comm.ComCloseEventHdl += (s, e) => Closed.Set();
            handler.PackData += Pm.PackDataHdl;
            handler.UnpackData += Pm.UnPackDataHdl;
            handler.ResetComBuffer += Pm.ResetFirstConnect;
            Pm.UpdateHMI += (s, e) => { lock (seen) { foreach (byte id in e.Arg) seen[id] = Seen(id) + 1; Monitor.PulseAll(seen); } };
            Comm.StartComm();
        }

        int Seen(byte id) => seen.TryGetValue(id, out int n) ? n : 0;

        /// <summary>Queues cmd and waits for the next reply item with id.</summary>
        public bool Send(ProtocolCmd cmd, byte id)
        {
            int before;
            lock (seen) before = Seen(id);
            Pm.cmdData.Add(cmd);
            return WaitFor(id, before);
        }

        /// <summary>Waits until more than before reply items with id have come.</summary>
        public bool WaitFor(byte id, int before = 0)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            lock (seen)
                while (Seen(id) <= before)
                    if (DateTime.Now >= end || !Monitor.Wait(seen, end - DateTime.Now)) return Seen(id) > before;
            return true;
        }

        /// <summary>Waits for the next reply item with id.</summary>
        public bool Next(byte id)
        {
            int before;
            lock (seen) before = Seen(id);
            return WaitFor(id, before);
        }

        public void Dispose() => Comm.CloseComm();
    }
}
