// Stand-in for the maker's IPC runtime Ixvera.Proglibs.Ipc2, which is not to be had: the server
// that listens for a registered object and the client that connects to it, over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// On connecting, the client sends the server name and the modules it requires; the server
    /// answers with its checksum and module list, or refuses with the reason. The TCP port is
    /// IPC2_PORT's, else DEFAULT_PORT.
    /// </summary>
    public class Connector
    {
        private const int DEFAULT_PORT = 47020;

        private readonly List<ConnectionHandler> mConnections = new List<ConnectionHandler>();
        private string mProtocolChksum = "";
        private TcpListener mListener;

        public static int Port
        {
            get
            {
                string port = Environment.GetEnvironmentVariable("IPC2_PORT");
                return string.IsNullOrEmpty(port) ? DEFAULT_PORT : int.Parse(port);
            }
        }

        public void SetProtocolChksum(string chksum)
        {
            mProtocolChksum = chksum;
        }

        /// <summary>
        /// Listens on loopback, or on every interface when allowRemote. Each connection starts
        /// with the stub that the factory makes for instance, under id 0.
        /// </summary>
        public void RegisterServerImpl(string name, bool allowRemote, Type type, object instance, Func<object, int, ConnectionHandler, IStub> stubFactory, List<string> modules)
        {
            TcpListener listener = new TcpListener(allowRemote ? IPAddress.Any : IPAddress.Loopback, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            mListener = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Answer(client, name, type, instance, stubFactory, modules)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true, Name = "Ipc2 listener" }.Start();
        }

        /// <summary>
        /// Stops listening and closes the server's connections.
        /// </summary>
        public void UnregisterServerImpl()
        {
            mListener?.Stop();
            mListener = null;
            lock (mConnections)
            {
                foreach (ConnectionHandler ch in mConnections)
                {
                    ch.Close();
                }
                mConnections.Clear();
            }
        }

        /// <summary>
        /// Connects to the server name on host, or on this machine when host is null; fails
        /// through Dus when the server refuses.
        /// </summary>
        public ConnectionHandler ConnectImpl(string name, string host, List<string> modules)
        {
            TcpClient client = new TcpClient();
            if (host == null)
            {
                client.Connect(IPAddress.Loopback, Port);
            }
            else
            {
                client.Connect(host, Port);
            }
            client.NoDelay = true;
            BinaryWriter writer = new BinaryWriter(client.GetStream());
            BinaryReader reader = new BinaryReader(client.GetStream());
            StringMarshaller.Encode(writer, name, null);
            WriteList(writer, modules);
            bool accepted = BoolMarshaller.Decode(reader, null);
            string answer = StringMarshaller.Decode(reader, null);
            if (!accepted)
            {
                client.Close();
                Dus.Dus.Fatal("Connection to " + name + " refused: " + answer);
            }
            ConnectionHandler ch = new ConnectionHandler(client, false, ReadList(reader));
            ch.Start();
            return ch;
        }

        public void DisconnectImpl(ConnectionHandler ch)
        {
            ch.Close();
        }

        private void Answer(TcpClient client, string name, Type type, object instance, Func<object, int, ConnectionHandler, IStub> stubFactory, List<string> modules)
        {
            try
            {
                client.NoDelay = true;
                BinaryWriter writer = new BinaryWriter(client.GetStream());
                BinaryReader reader = new BinaryReader(client.GetStream());
                string theirName = StringMarshaller.Decode(reader, null);
                string missing = ReadList(reader).Find(module => !modules.Contains(module));
                string refusal = theirName != name ? "the server is " + name + ", not " + theirName : missing != null ? "module " + missing + " is missing" : null;
                BoolMarshaller.Encode(writer, refusal == null, null);
                if (refusal != null)
                {
                    StringMarshaller.Encode(writer, refusal, null);
                    client.Close();
                    return;
                }
                StringMarshaller.Encode(writer, mProtocolChksum, null);
                WriteList(writer, modules);
                ConnectionHandler ch = new ConnectionHandler(client, true, modules);
                ch.AddRootStub(instance, type, stubFactory);
                lock (mConnections)
                {
                    mConnections.RemoveAll(old => !old.IsConnected);
                    mConnections.Add(ch);
                }
                ch.Start();
            }
            catch (IOException)
            {
                client.Close();
            }
        }

        private static void WriteList(BinaryWriter writer, List<string> items)
        {
            IntMarshaller.Encode(writer, items.Count, null);
            foreach (string item in items)
            {
                StringMarshaller.Encode(writer, item, null);
            }
        }

        private static List<string> ReadList(BinaryReader reader)
        {
            List<string> items = new List<string>();
            for (int count = IntMarshaller.Decode(reader, null); count > 0; count--)
            {
                items.Add(StringMarshaller.Decode(reader, null));
            }
            return items;
        }
    }
}
