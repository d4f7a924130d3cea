//------------------------------------------------------------------
// Stand-in for the maker's IPC library Ixvera.Proglibs.Ipc2, which
// can't be had: one end of a connection, with the stubs (server) or
// proxies (client) it holds. A message on the wire is its byte count
// and bytes; a request starts with the id of the stub it calls.
//------------------------------------------------------------------

namespace Ixvera.Proglibs.Ipc2
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;

    public class ConnectionHandler
    {
        private readonly TcpClient mClient;
        private readonly BinaryReader mIn;
        private readonly BinaryWriter mOut;
        private readonly List<string> mModules;
        private readonly object mSendLock = new object();
        private readonly Dictionary<int, IStub> mStubs = new Dictionary<int, IStub>();
        private readonly Dictionary<(object, Type), IStub> mStubsByKey = new Dictionary<(object, Type), IStub>();
        private readonly Dictionary<int, WeakReference<IProxy>> mProxies = new Dictionary<int, WeakReference<IProxy>>();
        private int mNextStubId;

        internal ConnectionHandler(TcpClient client, bool isServer, List<string> modules)
        {
            mClient = client;
            mClient.NoDelay = true;
            mIn = new BinaryReader(client.GetStream());
            mOut = new BinaryWriter(client.GetStream());
            mModules = modules;
            IsServer = isServer;
            IsConnected = true;
        }

        public bool IsServer { get; }

        public bool IsConnected { get; private set; }

        public ByteStream Allocate(int size)
        {
            return new ByteStream(new MemoryStream(size));
        }

        public void Free(ByteStream stream)
        {
            stream?.Stream.Dispose();
        }

        public byte GetModuleId(string name)
        {
            return (byte)mModules.IndexOf(name);
        }

        /// <summary>
        /// Sends a request and returns its reply, or null when the connection is lost or closed.
        /// Every call of the generated code waits for its reply.
        /// </summary>
        public ByteStream Send(ByteStream stream, bool waitForReply)
        {
            lock (mSendLock)
            {
                try
                {
                    if (!IsConnected)
                    {
                        return null;
                    }
                    Write(stream);
                    return Read();
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    Close();
                    return null;
                }
                finally
                {
                    Free(stream);
                }
            }
        }

        /// <summary>
        /// Returns the stub made for the key and type with one more reference, else a new stub.
        /// </summary>
        public IStub GetOrCreateStub(object key, Type type, Func<object, int, ConnectionHandler, IStub> factory)
        {
            if (mStubsByKey.TryGetValue((key, type), out IStub stub))
            {
                stub.IncreaseReferenceCount();
                return stub;
            }
            stub = factory(key, mNextStubId++, this);
            mStubs.Add(stub.Id, stub);
            mStubsByKey.Add((key, type), stub);
            return stub;
        }

        public IStub GetStub(int id)
        {
            return mStubs[id];
        }

        /// <summary>
        /// Drops the stub when no reference to it is left.
        /// </summary>
        public void DecreaseStubReferenceCount(IStub stub, int amount, Type type)
        {
            if (stub.DecreaseReferenceCount(amount) == 0)
            {
                mStubs.Remove(stub.Id);
                mStubsByKey.Remove((stub.Key, type));
            }
        }

        /// <summary>
        /// Returns the proxy held for the stub id with one more reference, else a new proxy.
        /// </summary>
        public IProxy GetOrCreateProxy(int stubId, Func<int, ConnectionHandler, IProxy> factory)
        {
            lock (mProxies)
            {
                if (mProxies.TryGetValue(stubId, out WeakReference<IProxy> held) && held.TryGetTarget(out IProxy proxy))
                {
                    proxy.IncreaseReferenceCount();
                    return proxy;
                }
                proxy = factory(stubId, this);
                mProxies[stubId] = new WeakReference<IProxy>(proxy);
                return proxy;
            }
        }

        public void RemoveProxy(int stubId)
        {
            lock (mProxies)
            {
                mProxies.Remove(stubId);
            }
        }

        /// <summary>
        /// Serves the requests of a server's connection until it ends; an exception while serving
        /// a call closes the connection.
        /// </summary>
        internal void Serve()
        {
            try
            {
                while (true)
                {
                    ByteStream request = Read();
                    ByteStream reply = GetStub(request.Reader.ReadInt32()).Receive(request, this);
                    Write(reply);
                    Free(reply);
                }
            }
            catch (Exception)
            {
                // The client went away, or the call failed.
            }
            finally
            {
                Close();
            }
        }

        internal void Close()
        {
            IsConnected = false;
            mClient.Close();
        }

        private void Write(ByteStream stream)
        {
            byte[] bytes = stream.Stream.ToArray();
            mOut.Write(bytes.Length);
            mOut.Write(bytes);
            mOut.Flush();
        }

        private ByteStream Read()
        {
            int length = mIn.ReadInt32();
            byte[] bytes = mIn.ReadBytes(length);
            if (bytes.Length < length)
            {
                throw new EndOfStreamException();
            }
            return new ByteStream(new MemoryStream(bytes));
        }
    }
}
