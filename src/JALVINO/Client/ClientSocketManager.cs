/*
 * Keeps a socket client connected to one server endpoint, introduces itself with a client key, and
 * answers server-initiated calls by running services from the supplied container. Connect makes
 * one blocking attempt. A failed attempt or a later disconnect starts a background thread whose
 * loop retries with a growing wait until a connection succeeds or Dispose stops it. On connect,
 * the client key is sent before Online is set and OnlineStateChanged fires. A ban notice disposes
 * the manager before ClientBanned is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SuperSocket.ClientEngine;
using JALVINO.BCP;
using System.Net;
using Proto;
using System.Threading;

namespace JALVINO.Client
{
    public class ClientSocketManager : IDisposable
    {
        private string clientName;

        /// <summary>
        /// Setting the name also pushes it to the socket client, and the same value prefixes every
        /// log line this class writes.
        /// </summary>
        public string ClientName
        {
            get { return clientName; }
            set
            {
                clientName = value;
                _client.ClientName = value;

            }
        }

        /// <summary>
        /// Fixed at construction. serverIp goes through IPAddress.Parse on every connect attempt,
        /// so text that is not an IP address throws at that point.
        /// </summary>
        private string serverIp;
        private string clientkey;
        private int port;

        public event EventHandler<OnlineStateChangeEventArgs> OnlineStateChanged;

        public event EventHandler<BanEventArgs> ClientBanned;

        /// <summary>
        /// Becomes true only after the client key was sent, and false on each disconnect.
        /// </summary>
        public bool Online { get; set; }

        private SISSBackwardClientSide _client = null;
        private IClientServiceContainer _servicesContainer;

        /// <summary>
        /// Set once by Dispose and never cleared. The reconnect loop checks it before each wait
        /// round and again before each connect attempt.
        /// </summary>
        private bool stopClient = false;
        /// <summary>
        /// Subscribes to the socket client's events here, so bans, disconnects and incoming calls
        /// are handled from construction on.
        /// </summary>
        public ClientSocketManager(string serverIp, int port, string clientkey, IClientServiceContainer servicesContainer)
        {
            this.serverIp = serverIp;
            this.clientkey = clientkey;
            this.port = port;
            _client = new SISSBackwardClientSide();
            _client.ProcessBackwardRequest += new BackwardRequestHandler(_client_ProcessBackwardRequest);
            _client.ClientConnected += new EventHandler(_client_ClientConnected);
            _client.ClientDisConnected += new EventHandler(_client_ClientDisConnected);
            _client.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(_client_Error);
            _client.ClientBanned += new EventHandler<BanEventArgs>(_client_ClientBanned);
            this._servicesContainer = servicesContainer;
        }
        /// <summary>
        /// 服务被禁止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _client_ClientBanned(object sender, BanEventArgs e)
        {
            // Disposing first sets stopClient, so no reconnect loop keeps dialing after a ban.
            // Subscribers are told only after that.
            this.Dispose();
            if (ClientBanned != null)
            {
                ClientBanned(this, e);
            }
        }

        void _client_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            var message = e.Exception.Message;
        }


        /// <summary>
        /// 尝试连线
        /// </summary>
        private void TryBackConnect()
        {
            // TryConnect runs on its own thread, so Connect and the disconnect handler return at
            // once instead of blocking through the retry waits.
            Thread backThread = new Thread(new ThreadStart(TryConnect));
            try
            {
                backThread.Start();
            }
            catch (Exception e)
            {
                SocketLogger.Error(ClientName + "_尝试重连TryBackConnect调用失败：" + e.Message);
                try
                {
                    backThread.Abort();
                }
                catch (Exception e1)
                {
                    SocketLogger.Error(ClientName + "_线程终止backThread：" + e1.Message);
                }
            }
        }
        /// <summary>
        /// Retries until connected or stopped. Only one thread runs the loop at a time, and any
        /// other call returns at once.
        /// </summary>
        private void TryConnect()
        {
            bool connected = false;
            // The unlocked check lets extra threads leave without queuing on the lock. The second
            // check inside the lock covers two threads that passed the first check together.
            if (!onConnecting)
            {
                lock (LOCK_ITEM)
                {
                    if (!onConnecting)
                    {
                        onConnecting = true;
                        // Waits grow by five seconds per round: 1 s before the first attempt, then
                        // 6 s, 11 s, 16 s and so on, with no upper bound.
                        reConnectTimeOut = 1;
                        while (!connected && !stopClient)
                        {
                            // Dispose sets stopWait, which ends the wait at once.
                            stopWait.WaitOne(reConnectTimeOut * 1000);
                            reConnectTimeOut = reConnectTimeOut + 5;

                            try
                            {
                                SocketLogger.Info(ClientName + "开始尝试重连");
                                // The socket connect is only attempted when the container reports
                                // the server online, and not once Dispose has set stopClient during
                                // the wait. Otherwise the loop waits for the next round.
                                if (!stopClient && this._servicesContainer.CheckServerOnline())
                                {
                                    connected = _client.Connect(IPAddress.Parse(serverIp), port);
                                    if (connected)
                                    {
                                        // Cleared only on success, which lets a later disconnect
                                        // start a fresh loop.
                                        onConnecting = false;
                                        SocketLogger.Info(ClientName + "_重连成功");
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failed attempt, including a parse or connect exception, is
                                // logged and the loop goes on to its next wait.
                                SocketLogger.Info(ClientName + "_重连异常：" + ex.Message);
                            }
                        }
                    }
                }
            }
        }




        /// <summary>
        /// True while a reconnect loop owns LOCK_ITEM, which keeps two loops from running in
        /// parallel.
        /// </summary>
        private bool onConnecting = false;
        object LOCK_ITEM = new object();
        private int reConnectTimeOut = 5;
        /// <summary>
        /// Manual-reset, so once Dispose sets it, every later wait also returns immediately.
        /// </summary>
        private ManualResetEvent stopWait = new ManualResetEvent(false);
        void _client_ClientDisConnected(object sender, EventArgs e)
        {
            // Online flips and subscribers hear of it before reconnection starts.
            Online = false;
            SocketLogger.Info(ClientName + "_连接断线");
            if (OnlineStateChanged != null)
            {
                OnlineStateChangeEventArgs args = new OnlineStateChangeEventArgs();
                args.Online = Online;
                OnlineStateChanged(this, args);
            }

            // If Dispose already ran, the new thread finds stopClient set and its loop body never
            // runs.
            TryBackConnect();
        }
        /// <summary>
        /// 连接
        /// </summary>
        public void Connect()
        {
            // One blocking attempt on the caller's thread; only a failure hands over to the
            // background retries.
            bool isConnected = _client.Connect(IPAddress.Parse(serverIp), port);
            if (!isConnected)
            {
                SocketLogger.Info(ClientName + "_连接失败");
                reConnectTimeOut = 5;
                TryBackConnect();
            }
            else
            {
                SocketLogger.Info(ClientName + "连接成功");
            }
        }
        void _client_ClientConnected(object sender, EventArgs e)
        {
            try
            {
                // The key goes out first as a call-type message. If sending throws, the method
                // returns with Online unchanged and no event raised.
                _client.SendMsg(DefeatMessage.Types.Type.CallMessage, clientkey);
            }
            catch (Exception)
            {
                SocketLogger.Error(ClientName + "想服务器发送客户端标识失败:" + clientkey);
                return;
            }
            SocketLogger.Info(ClientName + "连接成功，向线上发出客户端标识clientkey：" + clientkey);
            Online = true;
            if (OnlineStateChanged != null)
            {
                OnlineStateChangeEventArgs args = new OnlineStateChangeEventArgs();
                args.Online = Online;
                OnlineStateChanged(this, args);
            }
        }
        /// <summary>
        /// 处理线上调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="request"></param>
        void _client_ProcessBackwardRequest(object sender, BCP.BackwardRequest request)
        {
            // RequestData must be a JSON array laid out as [service, operation, arg...]; e.g.
            // ["Orders","Get",5,"x"] calls service Orders, operation Get with arguments 5 and "x".
            // A non-array (jarray becomes null) or fewer than two items throws, is logged, and no
            // reply is sent.
            try
            {
                var jarray = request.RequestData as Newtonsoft.Json.Linq.JArray;
                var serviceName = jarray[0].ToString();
                var operationName = jarray[1].ToString();
                List<Newtonsoft.Json.Linq.JToken> argsObj = new List<Newtonsoft.Json.Linq.JToken>();
                for (int i = 2; i < jarray.Count; i++)
                {
                    argsObj.Add(jarray[i]);
                }
                var obj = this._servicesContainer.GetServiceResult(serviceName, operationName, argsObj.ToArray());
                // ReplyId and ClientId are copied from the request so the reply pairs with it, and
                // the service result travels back as a JSON string.
                BCP.BackwardResponse response = new BCP.BackwardResponse()
                {
                    ReplyId = request.Id,
                    ClientId = request.ClientId,
                    ResponseData = Newtonsoft.Json.JsonConvert.SerializeObject(obj)
                };
                _client.ReplyBackwardRequest(response);

            }
            catch (Exception e)
            {
                SocketLogger.Error(this.ClientName + "线上调用线下方法，线下执行失败：" + request.RequestData + "/n Exception" + e.Message);
            }

        }

        #region IDisposable 成员
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // stopClient is set before the event is signalled, so the woken loop sees the stop and
            // skips its connect attempt. Only then is the socket client released.
            stopClient = true;
            stopWait.Set();
            _client.Dispose();
        }

        #endregion
    }
}
