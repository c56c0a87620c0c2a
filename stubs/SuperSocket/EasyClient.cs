// Stand-in for EasyClient of SuperSocket.ClientEngine (not served here). Only the members that this
// project calls; the socket work is done by AsyncTcpSession of the served
// SuperSocket.ClientEngine.Core.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SuperSocket.ProtoBase;

namespace SuperSocket.ClientEngine
{
    /// <summary>
    /// One connection at a time, whose received bytes run through a receive filter to a package
    /// handler.
    /// </summary>
    public class EasyClient
    {
        private AsyncTcpSession session;
        private Action<ArraySegment<byte>> receive;

        public event EventHandler Connected;
        public event EventHandler Closed;
        public event EventHandler<ErrorEventArgs> Error;

        public bool IsConnected
        {
            get
            {
                AsyncTcpSession current = session;
                return current != null && current.IsConnected;
            }
        }

        /// <summary>
        /// Sets the filter and handler for the next connection. Received bytes gather until the
        /// filter gives null; after each package only its last rest bytes are kept.
        /// </summary>
        public void Initialize<TPackageInfo>(IReceiveFilter<TPackageInfo> receiveFilter, Action<TPackageInfo> handler)
            where TPackageInfo : class, IPackageInfo
        {
            BufferList data = new BufferList();
            receive = segment =>
            {
                data.Add(segment);
                try
                {
                    int rest;
                    TPackageInfo package;
                    while (data.Total > 0 && (package = receiveFilter.Filter(data, out rest)) != null)
                    {
                        byte[] received = data.SelectMany(bytes => bytes).ToArray();
                        data.Clear();
                        data.Add(new ArraySegment<byte>(received, received.Length - rest, rest));
                        try
                        {
                            handler(package);
                        }
                        catch (Exception e)
                        {
                            OnError(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    OnError(e);
                }
            };
        }

        /// <summary>
        /// Starts a new connection; the task gives false when it cannot be made. Events of an
        /// earlier connection are not raised after this.
        /// </summary>
        public Task<bool> ConnectAsync(EndPoint remoteEndPoint)
        {
            TaskCompletionSource<bool> connecting = new TaskCompletionSource<bool>();
            AsyncTcpSession current = new AsyncTcpSession();
            Action<ArraySegment<byte>> received = receive;
            current.Connected += (sender, e) =>
            {
                try
                {
                    Raise(Connected);
                }
                finally
                {
                    connecting.TrySetResult(true);
                }
            };
            current.Error += (sender, e) =>
            {
                connecting.TrySetResult(false);
                if (session == current)
                {
                    OnError(e.Exception);
                }
            };
            current.Closed += (sender, e) =>
            {
                if (session == current)
                {
                    Raise(Closed);
                }
            };
            current.DataReceived += (sender, e) =>
            {
                if (session == current)
                {
                    byte[] data = new byte[e.Length];
                    Buffer.BlockCopy(e.Data, e.Offset, data, 0, e.Length);
                    received(new ArraySegment<byte>(data));
                }
            };
            session = current;
            current.Connect(remoteEndPoint);
            return connecting.Task;
        }

        public void Send(ArraySegment<byte> segment)
        {
            session.Send(segment);
        }

        /// <summary>
        /// Closes an open connection, which raises Closed.
        /// </summary>
        public void Close()
        {
            AsyncTcpSession current = session;
            if (current != null && current.IsConnected)
            {
                current.Close();
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnError(Exception e)
        {
            EventHandler<ErrorEventArgs> handler = Error;
            if (handler != null)
            {
                handler(this, new ErrorEventArgs(e));
            }
        }
    }
}
