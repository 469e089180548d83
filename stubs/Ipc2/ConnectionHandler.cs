// Stand-in for the maker's IPC runtime Ixvera.Proglibs.Ipc2, which is not to be had: one TCP
// connection, with the stub and proxy tables of its side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// Carries framed messages (payload length, request or reply, call number, payload) over one
    /// connection. Send blocks until its reply arrives; every arriving request is handled on a
    /// worker thread of its own, so that either side can call the other back while it waits.
    /// </summary>
    public class ConnectionHandler
    {
        private const byte REQUEST = 0;
        private const byte REPLY = 1;

        private readonly TcpClient mClient;
        private readonly BinaryReader mReader;
        private readonly BinaryWriter mWriter;
        private readonly List<string> mModules;
        private readonly object mLock = new object();
        private readonly Dictionary<int, TaskCompletionSource<ByteStream>> mPendingCalls = new Dictionary<int, TaskCompletionSource<ByteStream>>();
        private readonly Dictionary<int, (IStub Stub, Type Type)> mStubs = new Dictionary<int, (IStub Stub, Type Type)>();
        private readonly Dictionary<int, WeakReference<IProxy>> mProxies = new Dictionary<int, WeakReference<IProxy>>();
        private int mNextStubId = 1;
        private int mNextCall;

        internal ConnectionHandler(TcpClient client, bool isServer, List<string> modules)
        {
            mClient = client;
            mReader = new BinaryReader(client.GetStream());
            mWriter = new BinaryWriter(client.GetStream());
            mModules = modules;
            IsServer = isServer;
            IsConnected = true;
        }

        public bool IsServer { get; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// A module's id is its place in the server's module list.
        /// </summary>
        public byte GetModuleId(string name)
        {
            int id = mModules.IndexOf(name);
            Dus.Dus.Assert(id >= 0, "Unknown module: " + name);
            return (byte) id;
        }

        /// <summary>
        /// Gives a stream over exactly usedSize bytes.
        /// </summary>
        public ByteStream Allocate(int usedSize)
        {
            return new ByteStream(new byte[usedSize], true);
        }

        /// <summary>
        /// Closes the buffer, so that reading it afterwards fails.
        /// </summary>
        public void Free(ByteStream data)
        {
            data?.Reader.Dispose();
        }

        /// <summary>
        /// Sends a request and waits for its reply; null when the connection is gone or is lost
        /// before the reply arrives. Every request has a reply, whatever sendOnly says.
        /// </summary>
        public ByteStream Send(ByteStream data, bool sendOnly = false)
        {
            TaskCompletionSource<ByteStream> reply = new TaskCompletionSource<ByteStream>(TaskCreationOptions.RunContinuationsAsynchronously);
            int call;
            lock (mLock)
            {
                if (!IsConnected)
                {
                    return null;
                }
                call = ++mNextCall;
                mPendingCalls[call] = reply;
            }
            Write(REQUEST, call, data);
            return reply.Task.Result;
        }

        /// <summary>
        /// The same key and type give the stub that exists, with one more reference; else the
        /// factory makes a stub under the next id.
        /// </summary>
        public IStub GetOrCreateStub(object key, Type type, Func<object, int, ConnectionHandler, IStub> factory)
        {
            lock (mLock)
            {
                foreach ((IStub stub, Type stubType) in mStubs.Values)
                {
                    if (ReferenceEquals(stub.Key, key) && stubType == type)
                    {
                        stub.IncreaseReferenceCount();
                        return stub;
                    }
                }
                return AddStub(mNextStubId++, key, type, factory);
            }
        }

        public IStub GetStub(int id)
        {
            lock (mLock)
            {
                return mStubs.TryGetValue(id, out (IStub Stub, Type Type) entry) ? entry.Stub : null;
            }
        }

        /// <summary>
        /// Drops the stub from this connection's table when its count reaches 0.
        /// </summary>
        public void DecreaseStubReferenceCount(IStub stub, int amount, Type type)
        {
            lock (mLock)
            {
                if (stub.DecreaseReferenceCount(amount) == 0)
                {
                    mStubs.Remove(stub.Id);
                }
            }
        }

        /// <summary>
        /// A live proxy for this id gets one more reference; else the factory makes one. Proxies
        /// are held weakly, so that a dropped proxy's finalizer can release it.
        /// </summary>
        public IProxy GetOrCreateProxy(int id, Func<int, ConnectionHandler, IProxy> factory)
        {
            lock (mLock)
            {
                if (mProxies.TryGetValue(id, out WeakReference<IProxy> entry) && entry.TryGetTarget(out IProxy proxy))
                {
                    proxy.IncreaseReferenceCount();
                    return proxy;
                }
                proxy = factory(id, this);
                mProxies[id] = new WeakReference<IProxy>(proxy);
                return proxy;
            }
        }

        public void RemoveProxy(int id)
        {
            lock (mLock)
            {
                mProxies.Remove(id);
            }
        }

        /// <summary>
        /// Files the root object of a server connection under id 0.
        /// </summary>
        internal void AddRootStub(object instance, Type type, Func<object, int, ConnectionHandler, IStub> factory)
        {
            lock (mLock)
            {
                AddStub(0, instance, type, factory);
            }
        }

        internal void Start()
        {
            new Thread(ReadMessages) { IsBackground = true, Name = "Ipc2 reader" }.Start();
        }

        /// <summary>
        /// Closes the connection: waiting calls get null, and the stubs of this side are
        /// forgotten.
        /// </summary>
        internal void Close()
        {
            List<TaskCompletionSource<ByteStream>> waiting;
            lock (mLock)
            {
                if (!IsConnected)
                {
                    return;
                }
                IsConnected = false;
                waiting = new List<TaskCompletionSource<ByteStream>>(mPendingCalls.Values);
                mPendingCalls.Clear();
                mStubs.Clear();
            }
            mClient.Close();
            foreach (TaskCompletionSource<ByteStream> reply in waiting)
            {
                reply.TrySetResult(null);
            }
        }

        private IStub AddStub(int id, object key, Type type, Func<object, int, ConnectionHandler, IStub> factory)
        {
            IStub stub = factory(key, id, this);
            mStubs[id] = (stub, type);
            return stub;
        }

        private void Write(byte kind, int call, ByteStream data)
        {
            try
            {
                lock (mWriter)
                {
                    mWriter.Write(data.Buffer.Length);
                    mWriter.Write(kind);
                    mWriter.Write(call);
                    mWriter.Write(data.Buffer);
                    mWriter.Flush();
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Close();
            }
        }

        private void ReadMessages()
        {
            try
            {
                while (true)
                {
                    int length = mReader.ReadInt32();
                    byte kind = mReader.ReadByte();
                    int call = mReader.ReadInt32();
                    byte[] payload = mReader.ReadBytes(length);
                    if (payload.Length < length)
                    {
                        break;
                    }
                    if (kind == REQUEST)
                    {
                        new Thread(() => Handle(call, payload)) { IsBackground = true, Name = "Ipc2 worker" }.Start();
                        continue;
                    }
                    TaskCompletionSource<ByteStream> reply;
                    lock (mLock)
                    {
                        mPendingCalls.Remove(call, out reply);
                    }
                    reply?.TrySetResult(new ByteStream(payload, false));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            Close();
        }

        /// <summary>
        /// Hands a request to the stub that its first 4 bytes name and sends back what the stub
        /// returns. A request that fails closes the connection, so its caller gets null.
        /// </summary>
        private void Handle(int call, byte[] payload)
        {
            try
            {
                ByteStream data = new ByteStream(payload, false);
                int id = IntMarshaller.Decode(data.Reader, this);
                IStub stub = GetStub(id);
                Dus.Dus.Assert(stub != null, "No stub with id " + id);
                Write(REPLY, call, stub.Receive(data, this));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Ipc2: a request failed, the connection is closed: " + e.Message);
                Close();
            }
        }
    }
}
