// Stand-in for the IQRF coordinator module and its nodes: a pseudo-terminal whose slave side is
// linked at a path, answering DPA requests in HDLC frames for the nodes of a network file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace IqrfNetworkStub
{
    /// <summary>
    /// One node of the stand-in's network, as a line of the network file gives it.
    /// </summary>
    public class StubNode
    {
        public int Address;
        public double Temperature;
        public double Humidity;
        public byte[] Ports = new byte[3];
        public byte[] Directions = new byte[3];
        public bool SensorFault;
        public bool Silent;
        public bool Bonded;
        public bool Discovered;
        public ushort HwPid;
        public ushort HwPidVersion;
        public uint ModuleId;

        /// <summary>
        /// Fields: address temperature humidity portA portB portC sensorFault silent bonded hwpid
        /// hwpidVersion moduleId; numbers may be written in hex with 0x.
        /// </summary>
        public static StubNode Parse(string line)
        {
            var f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return new StubNode
            {
                Address = (int)Number(f[0]),
                Temperature = double.Parse(f[1], CultureInfo.InvariantCulture),
                Humidity = double.Parse(f[2], CultureInfo.InvariantCulture),
                Ports = new[] { (byte)Number(f[3]), (byte)Number(f[4]), (byte)Number(f[5]) },
                SensorFault = Number(f[6]) != 0,
                Silent = Number(f[7]) != 0,
                Bonded = Number(f[8]) != 0,
                HwPid = (ushort)Number(f[9]),
                HwPidVersion = (ushort)Number(f[10]),
                ModuleId = (uint)Number(f[11]),
            };
        }

        static long Number(string text)
        {
            return text.StartsWith("0x") ? Convert.ToInt64(text.Substring(2), 16) : long.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// SHT2x raw value; the two top bits tell a good I2C read and stay clear on a faulty sensor.
        /// </summary>
        public ushort SensorRaw(bool temperature)
        {
            double raw = temperature ? (Temperature + 46.85) * 16384 / 175.72 : (Humidity + 6) * 16384 / 125;
            return (ushort)(((int)Math.Round(raw) & 0x3FFF) | (SensorFault ? 0 : 0xC000));
        }
    }

    /// <summary>
    /// Serves the coordinator on a pseudo-terminal until disposed.
    /// </summary>
    public class CoordinatorStub : IDisposable
    {
        const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1, TCSANOW = 0;
        static readonly string[] PortNames = { "A", "B", "C" };

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int Fd; public short Events; public short Revents; }

        [DllImport("libc.so.6", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc.so.6", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc.so.6", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc.so.6")] static extern IntPtr ptsname(int fd);
        [DllImport("libc.so.6", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc.so.6")] static extern int close(int fd);
        [DllImport("libc.so.6", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc.so.6", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc.so.6", SetLastError = true)] static extern int poll(ref PollFd fds, ulong count, int timeout);
        [DllImport("libc.so.6")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc.so.6")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc.so.6")] static extern int tcsetattr(int fd, int action, byte[] termios);

        public string SlavePath { get; private set; }
        public IReadOnlyList<StubNode> Nodes { get { return m_Nodes; } }

        readonly List<StubNode> m_Nodes;
        readonly string m_LinkPath;
        readonly int m_Master;
        readonly int m_Slave;
        readonly Thread m_Thread;
        volatile bool m_Stop;
        byte m_FrcResponseTime;
        // Status, then the last 9 bytes of the last FRC result.
        byte[] m_FrcExtraResult = new byte[10];

        public CoordinatorStub(string linkPath, string networkPath)
        {
            m_Nodes = File.ReadAllLines(networkPath)
                .Select(line => line.Split('#')[0].Trim())
                .Where(line => line.Length > 0)
                .Select(StubNode.Parse).ToList();

            m_Master = posix_openpt(O_RDWR | O_NOCTTY);
            if (m_Master < 0 || grantpt(m_Master) != 0 || unlockpt(m_Master) != 0)
            {
                throw new IOException("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            SlavePath = Marshal.PtrToStringAnsi(ptsname(m_Master));

            // The slave stays open here, so the master keeps working while the program reopens it.
            m_Slave = open(SlavePath, O_RDWR | O_NOCTTY);
            var termios = new byte[256];
            tcgetattr(m_Slave, termios);
            cfmakeraw(termios);
            tcsetattr(m_Slave, TCSANOW, termios);

            m_LinkPath = linkPath;
            File.Delete(linkPath);
            File.CreateSymbolicLink(linkPath, SlavePath);

            m_Thread = new Thread(Serve) { IsBackground = true };
            m_Thread.Start();
        }

        public void Dispose()
        {
            m_Stop = true;
            m_Thread.Join();
            File.Delete(m_LinkPath);
            close(m_Slave);
            close(m_Master);
        }

        void Serve()
        {
            var chunk = new byte[256];
            var frame = new List<byte>();
            bool escaped = false;
            var pollFd = new PollFd { Fd = m_Master, Events = POLLIN };

            while (!m_Stop)
            {
                if (poll(ref pollFd, 1, 100) <= 0)
                {
                    continue;
                }
                int count = (int)read(m_Master, chunk, (IntPtr)chunk.Length);
                for (int i = 0; i < count; i++)
                {
                    byte b = chunk[i];
                    if (b == 0x7E)
                    {
                        if (frame.Count > 0)
                        {
                            OnFrame(frame.ToArray());
                        }
                        frame.Clear();
                        escaped = false;
                    }
                    else if (escaped)
                    {
                        frame.Add((byte)(b ^ 0x20));
                        escaped = false;
                    }
                    else if (b == 0x7D)
                    {
                        escaped = true;
                    }
                    else
                    {
                        frame.Add(b);
                    }
                }
            }
        }

        /// <summary>
        /// 1-Wire CRC-8 from 0xFF, worked MSB first on bit-reversed bytes with polynomial 0x31.
        /// </summary>
        static byte Crc(byte[] data, int length)
        {
            int crc = 0xFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= Reverse(data[i]);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? ((crc << 1) ^ 0x31) & 0xFF : (crc << 1) & 0xFF;
                }
            }
            return Reverse((byte)crc);
        }

        static byte Reverse(byte b)
        {
            int r = 0;
            for (int bit = 0; bit < 8; bit++)
            {
                r |= ((b >> bit) & 1) << (7 - bit);
            }
            return (byte)r;
        }

        void Send(byte[] dpa)
        {
            var output = new List<byte> { 0x7E };
            foreach (byte b in dpa.Concat(new[] { Crc(dpa, dpa.Length) }))
            {
                if (b == 0x7E || b == 0x7D)
                {
                    output.Add(0x7D);
                    output.Add((byte)(b ^ 0x20));
                }
                else
                {
                    output.Add(b);
                }
            }
            output.Add(0x7E);
            write(m_Master, output.ToArray(), (IntPtr)output.Count);
        }

        /// <summary>
        /// The request's header with PCMD | 0x80, the error code, DPA value 0 and the data.
        /// </summary>
        static byte[] Reply(byte[] request, byte error, params byte[] data)
        {
            var rsp = new byte[8 + data.Length];
            // Bytes 4 and 5, the HWPID, are copied from the request, so a request sent with HWPID
            // 0xFFFF gets 0xFFFF back, whereas a real node answers with its own HWPID; the DPA
            // value byte always stays 0 here.
            Array.Copy(request, rsp, 6);
            rsp[3] |= 0x80;
            rsp[6] = error;
            data.CopyTo(rsp, 8);
            return rsp;
        }

        void OnFrame(byte[] frame)
        {
            int length = frame.Length - 1;
            if (length < 6 || Crc(frame, length) != frame[length])
            {
                Console.WriteLine("frame with a bad checksum dropped");
                return;
            }
            var request = frame.Take(length).ToArray();
            int nadr = request[0] | (request[1] << 8);

            if (nadr == 0x0000 || nadr == 0x00FC)
            {
                Send(Coordinator(request));
                return;
            }

            // The coordinator confirms the request: 0xFF, DPA value, hops, timeslot, response hops.
            var confirmation = new byte[11];
            Array.Copy(request, confirmation, 6);
            confirmation[6] = 0xFF;
            // Hops, timeslot and response hops are fixed at 1, 5 and 1 for every node address,
            // whereas a real coordinator takes them from the route to the node.
            confirmation[8] = 1;
            confirmation[9] = 5;
            confirmation[10] = 1;
            Send(confirmation);

            var node = m_Nodes.FirstOrDefault(n => n.Address == nadr && n.Bonded);
            if (node == null || node.Silent)
            {
                Console.WriteLine("node {0}: no answer", nadr);
                return;
            }
            // A fixed 50 ms delay before the node's answer, where a real network's delay grows
            // with the hops and the timeslot.
            Thread.Sleep(50);
            Send(Node(node, request));
        }

        byte[] Node(StubNode node, byte[] request)
        {
            string what = "node " + node.Address + " ";
            if (request[2] == 0x09 && request[3] <= 2)
            {
                var parts = new List<string>();
                for (int i = 6; i + 2 < request.Length; i += 3)
                {
                    byte port = request[i], mask = request[i + 1], value = request[i + 2];
                    if (request[3] == 1 && port == 0xFF)
                    {
                        parts.Add(string.Format("delay {0} ms", mask | (value << 8)));
                    }
                    else if (port < 3)
                    {
                        var target = request[3] == 0 ? node.Directions : node.Ports;
                        target[port] = (byte)((target[port] & ~mask) | (value & mask));
                        parts.Add(string.Format("port {0} 0x{1:X2}", PortNames[port], target[port]));
                    }
                }
                if (request[3] == 2)
                {
                    Console.WriteLine(what + "I/O get: A 0x{0:X2}, B 0x{1:X2}, C 0x{2:X2}", node.Ports[0], node.Ports[1], node.Ports[2]);
                    return Reply(request, 0, node.Ports);
                }
                Console.WriteLine(what + (request[3] == 0 ? "I/O direction: " : "I/O set: ") + string.Join(", ", parts));
                return Reply(request, 0);
            }
            if (request[2] == 0x20 && request[3] <= 1)
            {
                ushort raw = node.SensorRaw(request[3] == 0);
                Console.WriteLine(what + (request[3] == 0 ? "temperature" : "humidity") + " raw 0x{0:X4}", raw);
                return Reply(request, 0, (byte)raw, (byte)(raw >> 8));
            }
            return Unknown(what, request, request[2] == 0x09 || request[2] == 0x20);
        }

        static byte[] Unknown(string what, byte[] request, bool knownPeripheral)
        {
            Console.WriteLine(what + "PNUM 0x{0:X2} PCMD 0x{1:X2}: unknown", request[2], request[3]);
            return Reply(request, (byte)(knownPeripheral ? 0x02 : 0x03));
        }

        byte[] BondedCount(byte[] request, params byte[] before)
        {
            return Reply(request, 0, before.Concat(new[] { (byte)m_Nodes.Count(n => n.Bonded) }).ToArray());
        }

        byte[] Coordinator(byte[] request)
        {
            if (request[2] == 0x00)
            {
                switch (request[3])
                {
                    case 2:
                        var bitmap = new byte[32];
                        foreach (var node in m_Nodes.Where(n => n.Bonded))
                        {
                            bitmap[node.Address / 8] |= (byte)(1 << (node.Address % 8));
                        }
                        Console.WriteLine("coordinator get bonded nodes: " + string.Join(" ", m_Nodes.Where(n => n.Bonded).Select(n => n.Address)));
                        return Reply(request, 0, bitmap);

                    case 4:
                        var waiting = m_Nodes.FirstOrDefault(n => !n.Bonded && !n.Silent);
                        if (waiting == null)
                        {
                            Console.WriteLine("coordinator bond node: no node waiting");
                            return Reply(request, 0x01);
                        }
                        int address = request[6];
                        if (address == 0 || m_Nodes.Any(n => n.Bonded && n.Address == address))
                        {
                            address = Enumerable.Range(1, 239).First(a => !m_Nodes.Any(n => n.Bonded && n.Address == a));
                        }
                        waiting.Address = address;
                        waiting.Bonded = true;
                        Console.WriteLine("coordinator bond node: module 0x{0:X8} at {1}", waiting.ModuleId, address);
                        return BondedCount(request, (byte)address);

                    case 5:
                        foreach (var node in m_Nodes.Where(n => n.Address == request[6]))
                        {
                            node.Bonded = false;
                            node.Discovered = false;
                        }
                        Console.WriteLine("coordinator remove bonded node {0}", request[6]);
                        return BondedCount(request);

                    case 7:
                        // The TX power in byte 6 only goes to the log: every bonded node that is
                        // not silent counts as found, up to the address in byte 7, or all of them
                        // for 0, whereas a real coordinator finds only the nodes its radio reaches
                        // at that power.
                        var found = m_Nodes.Where(n => n.Bonded && !n.Silent && (request[7] == 0 || n.Address <= request[7])).ToList();
                        found.ForEach(n => n.Discovered = true);
                        Console.WriteLine("coordinator discovery, TX power {0}: {1} nodes", request[6], found.Count);
                        return Reply(request, 0, (byte)found.Count);
                }
            }
            else if (request[2] == 0x0D)
            {
                switch (request[3])
                {
                    case 3:
                        byte previous = m_FrcResponseTime;
                        m_FrcResponseTime = request[6];
                        Console.WriteLine("FRC set params: response time 0x{0:X2}", m_FrcResponseTime);
                        return Reply(request, 0, previous);

                    case 2:
                        return Reply(request, 0, FrcSelective(request));

                    case 1:
                        Console.WriteLine("FRC extra result");
                        return Reply(request, 0, m_FrcExtraResult);

                    // The embedded request, here a sleep, is only logged and reaches no node, and
                    // all 56 bytes of the answer stay 0, status and bits alike, whereas a real
                    // coordinator forwards it and sets the bits of the nodes that acknowledged.
                    case 0 when request[6] == 0x02 && request.Length > 13:
                        Console.WriteLine("FRC acknowledged broadcast, sleep for {0} x 2.097 s", request[12] | (request[13] << 8));
                        return Reply(request, 0, new byte[56]);
                }
            }
            return Unknown("coordinator ", request, request[2] == 0x00 || request[2] == 0x0D);
        }

        /// <summary>
        /// Status, then the first 55 bytes of the 64-byte FRC result: the k-th selected node's
        /// 16-bit value at index 2 + 2k. Its last 9 bytes wait for the extra result request.
        /// </summary>
        byte[] FrcSelective(byte[] request)
        {
            byte command = request[6];
            var data = new byte[65];
            var selected = Enumerable.Range(0, 240).Where(a => 7 + a / 8 < request.Length && (request[7 + a / 8] & (1 << (a % 8))) != 0).ToList();
            for (int k = 0; k < selected.Count && 2 + 2 * k + 1 < 64; k++)
            {
                var node = m_Nodes.FirstOrDefault(n => n.Address == selected[k] && n.Bonded && !n.Silent);
                ushort value = node == null ? (ushort)0 : FrcValue(node, command);
                data[1 + 2 + 2 * k] = (byte)value;
                data[1 + 2 + 2 * k + 1] = (byte)(value >> 8);
            }
            Console.WriteLine("FRC send selective 0x{0:X2} to {1}", command, string.Join(" ", selected));
            m_FrcExtraResult = new byte[] { 0 }.Concat(data.Skip(56)).ToArray();
            return data.Take(56).ToArray();
        }

        static ushort FrcValue(StubNode node, byte command)
        {
            switch (command)
            {
                case 0xF0: return (ushort)node.ModuleId;
                case 0xF1: return (ushort)(node.ModuleId >> 16);
                case 0xF2: return node.HwPid;
                case 0xF3: return node.HwPidVersion;
                case 0xF4: return node.SensorRaw(true);
                case 0xF5: return node.SensorRaw(false);
                default: return 0;
            }
        }
    }
}
