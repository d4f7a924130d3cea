//------------------------------------------------------------------
// Stand-in for the maker's IPC library Ixvera.Proglibs.Ipc2, which
// can't be had: a server listens on TCP and clients connect to it.
// The port is the setting IXVERA_IPC2_PORT (default 47810).
//------------------------------------------------------------------

namespace Ixvera.Proglibs.Ipc2
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public class Connector
    {
        private TcpListener mListener;
        private readonly List<ConnectionHandler> mConnections = new List<ConnectionHandler>();

        /// <summary>
        /// The TCP port of the server: the environment variable IXVERA_IPC2_PORT, else 47810.
        /// </summary>
        public static int Port
        {
            get { return int.TryParse(Environment.GetEnvironmentVariable("IXVERA_IPC2_PORT"), out int port) ? port : 47810; }
        }

        /// <summary>
        /// The checksum of the interface file that the registered server was generated from.
        /// </summary>
        public string ProtocolChksum { get; private set; }

        public void SetProtocolChksum(string chksum)
        {
            ProtocolChksum = chksum;
        }

        /// <summary>
        /// Listens for clients, on loopback only unless allowRemote, and serves each connection on a
        /// background thread; stub id 0 of every connection is made by the factory for the instance.
        /// </summary>
        public void RegisterServerImpl(string name, bool allowRemote, Type type, object instance,
            Func<object, int, ConnectionHandler, IStub> stubFactory, List<string> modules)
        {
            TcpListener listener = new TcpListener(allowRemote ? IPAddress.Any : IPAddress.Loopback, Port);
            listener.Start();
            mListener = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        ConnectionHandler ch = new ConnectionHandler(listener.AcceptTcpClient(), true, modules);
                        ch.GetOrCreateStub(instance, type, stubFactory);
                        lock (mConnections)
                        {
                            mConnections.Add(ch);
                        }
                        new Thread(() =>
                        {
                            ch.Serve();
                            lock (mConnections)
                            {
                                mConnections.Remove(ch);
                            }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception e) when (e is SocketException || e is InvalidOperationException)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and closes the server's connections.
        /// </summary>
        public void UnregisterServerImpl()
        {
            mListener.Stop();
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
        /// Connects to the server on the given host, or on this machine when host is null.
        /// </summary>
        public ConnectionHandler ConnectImpl(string name, string host, List<string> modules)
        {
            return new ConnectionHandler(new TcpClient(host ?? "localhost", Port), false, modules);
        }

        public void DisconnectImpl(ConnectionHandler ch)
        {
            ch.Close();
        }
    }
}
