// Stand-in for a SQL Server, which can't be had here. It listens on a loopback port that its
// caller chooses and answers Mono's System.Data.SqlClient over TDS just enough for
// SqlConnection.Open() and SqlCommand.ExecuteNonQuery() of a plain command (SQL batch, answered
// with DONE) or a parameterised one (RPC of sp_executesql, answered with DONEPROC), and keeps
// the text of each statement it received. Nothing more: no result rows, no SqlDependency.Start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace com.quadaro.commons.stubs
{
    public class SqlServerStandIn : IDisposable
    {
        private const byte SQL_BATCH = 0x01;
        private const byte RPC = 0x03;
        private const byte REPLY = 0x04;
        private const byte LOGIN7 = 0x10;
        private const byte PRELOGIN = 0x12;
        private const byte NTEXT = 0x63;
        private const byte DONE = 0xFD;
        private const byte DONEPROC = 0xFE;
        private const byte END_OF_MESSAGE = 0x01;

        private readonly TcpListener listener;
        private readonly List<string> statements = new List<string>();

        /// <summary>
        /// Starts listening on the given loopback port (0: any free port, see Port).
        /// </summary>
        public SqlServerStandIn(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// The text of each statement received, in order.
        /// </summary>
        public string[] Statements
        {
            get
            {
                lock (statements)
                {
                    return statements.ToArray();
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte type;
                    byte[] message;
                    while ((message = readMessage(stream, out type)) != null)
                    {
                        if (type == PRELOGIN)
                        {
                            // VERSION (6 bytes at offset 11), ENCRYPTION (1 byte at offset 17) = not supported
                            send(stream, new byte[] { 0x00, 0x00, 11, 0x00, 6, 0x01, 0x00, 17, 0x00, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
                        }
                        else if (type == LOGIN7)
                        {
                            send(stream, loginReply());
                        }
                        else if (type == SQL_BATCH)
                        {
                            int headers = BitConverter.ToInt32(message, 0);
                            record(Encoding.Unicode.GetString(message, headers, message.Length - headers));
                            send(stream, done(DONE));
                        }
                        else if (type == RPC)
                        {
                            record(rpcStatement(message));
                            send(stream, done(DONEPROC));
                        }
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        private void record(string statement)
        {
            lock (statements)
            {
                statements.Add(statement);
            }
        }

        /// <summary>
        /// ENVCHANGE collation, LOGINACK for TDS 7.4, DONE.
        /// </summary>
        private static byte[] loginReply()
        {
            byte[] programName = Encoding.Unicode.GetBytes("SqlServerStandIn");
            MemoryStream reply = new MemoryStream();
            reply.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 }, 0, 11);
            reply.Write(new byte[] { 0xAD }, 0, 1);
            reply.Write(BitConverter.GetBytes((ushort)(1 + 4 + 1 + programName.Length + 4)), 0, 2);
            reply.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(programName.Length / 2) }, 0, 6);
            reply.Write(programName, 0, programName.Length);
            reply.Write(new byte[] { 15, 0, 0x07, 0xD0 }, 0, 4);
            byte[] doneToken = done(DONE);
            reply.Write(doneToken, 0, doneToken.Length);
            return reply.ToArray();
        }

        private static byte[] done(byte token)
        {
            byte[] result = new byte[13];
            result[0] = token;
            return result;
        }

        /// <summary>
        /// The statement of an RPC of sp_executesql: its first parameter, an NVARCHAR, or an NTEXT when it is long.
        /// </summary>
        private static string rpcStatement(byte[] message)
        {
            int offset = BitConverter.ToInt32(message, 0);
            ushort procedureName = BitConverter.ToUInt16(message, offset);
            offset += 2 + (procedureName == 0xFFFF ? 2 : procedureName * 2) + 2;
            offset += 1 + message[offset] * 2 + 1;
            if (message[offset] == NTEXT)
            {
                // maximum length, collation, length, text
                return Encoding.Unicode.GetString(message, offset + 14, BitConverter.ToInt32(message, offset + 10));
            }
            return Encoding.Unicode.GetString(message, offset + 10, BitConverter.ToUInt16(message, offset + 8));
        }

        private static byte[] readMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!readFully(stream, header, 8))
                {
                    return null;
                }
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!readFully(stream, payload, payload.Length))
                {
                    return null;
                }
                message.Write(payload, 0, payload.Length);
            }
            while ((header[1] & END_OF_MESSAGE) == 0);
            return message.ToArray();
        }

        private static bool readFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private static void send(Stream stream, byte[] payload)
        {
            int length = payload.Length + 8;
            byte[] packet = new byte[length];
            packet[0] = REPLY;
            packet[1] = END_OF_MESSAGE;
            packet[2] = (byte)(length >> 8);
            packet[3] = (byte)length;
            packet[6] = 1;
            Array.Copy(payload, 0, packet, 8, payload.Length);
            stream.Write(packet, 0, length);
        }
    }
}
