/*
 * Keeps a SuperSocket EasyClient connection to a server that can push requests to this client.
 * Frames are decoded with ProtobufReceiveFilter, and events are raised for server calls, bans,
 * connection changes and errors. Connect checks the port, installs the frame handler and connects
 * synchronously; on success it starts a background heartbeat thread if none exists yet. The
 * heartbeat loop and the receive handler share heartBeatEnd and heartBeatResetEvent: the loop sets
 * a 20-second deadline, and a reply either wakes the loop in time or moves that deadline into the
 * past. Outgoing messages are built by BuildMessage, length-prefixed and written under a send
 * lock, while Dispose stops the loop and closes the socket.
 */
using Google.ProtocolBuffers;
using Newtonsoft.Json;
using JALVINO.BCP;
using JALVINO.Client.Protobuf;
using SuperSocket.ClientEngine;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace JALVINO.Client
{
    /// <summary>
    /// Thrown by Connect when the port is out of range.
    /// </summary>
    [Serializable]
    public class SISSException : Exception
    {
        public SISSException(string msg)
            : base(msg)
        {
        }
    }

    public class SISSBackwardClientSide : IDisposable
    {
        /// <summary>
        /// Raised on the receive path for each CallMessage frame whose JSON content deserializes to
        /// a non-null BackwardRequest.
        /// </summary>
        public event BackwardRequestHandler ProcessBackwardRequest;
        /// <summary>
        /// Raised when the server sends a Ban frame; the client disposes itself right after the
        /// handlers return.
        /// </summary>
        public event EventHandler<BanEventArgs> ClientBanned;
        public event EventHandler ClientConnected;
        /// <summary>
        /// Raised both when the socket closes and by the heartbeat loop on each missed reply, so
        /// handlers may see it several times during one outage.
        /// </summary>
        public event EventHandler ClientDisConnected;
        public event EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> Error;

        private string clientName;
        public string ClientName { get { return clientName; } set { clientName = value; } }

        /// <summary>
        /// Signalled by the receive handler when a heartbeat reply arrives, which wakes the waiting
        /// heartbeat loop early.
        /// </summary>
        AutoResetEvent heartBeatResetEvent = new AutoResetEvent(false);
        DateTime heartBeatStart;
        /// <summary>
        /// Deadline for the current heartbeat, written by the heartbeat loop and by the receive
        /// handler.
        /// </summary>
        DateTime heartBeatEnd;
        Thread heartBeatThread;
        private EasyClient _sissClient = null;  
        /// <summary>
        /// Set by Dispose to end the heartbeat loop.
        /// </summary>
        bool breakDown = false;
        /// <summary>
        /// True while a heartbeat loop is running.
        /// </summary>
        bool onRoll = false;
        private object LOCK_ITEM = new object();
        /// <summary>
        /// Makes concurrent callers write one frame at a time to the socket.
        /// </summary>
        private object LOCK_ITEM_SEND = new object();

        public SISSBackwardClientSide()
        {
            // Event wiring happens once here; later Connect calls reuse this same EasyClient.
            _sissClient = new EasyClient();
            _sissClient.Connected += new EventHandler(_sissClient_Connected);
            _sissClient.Closed += new EventHandler(_sissClient_Closed);
            _sissClient.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(_sissClient_Error);
        }

        private void _sissClient_Closed(object sender, EventArgs e)
        {
            if (ClientDisConnected != null)
            {
                ClientDisConnected(this, EventArgs.Empty);
            }
        }


        private void _sissClient_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            if (Error != null)
            {
                // The sender passed on is the EasyClient, not this object.
                Error(sender, e);
            }
        }

        void _sissClient_Connected(object sender, EventArgs e)
        {
            EventHandler handler = ClientConnected;
            if (null != handler) handler(this, EventArgs.Empty);
        }
        /// <summary>
        /// 滚动心跳
        /// </summary>
        private void RollHeartBeat()
        {
            if (!onRoll)//保证只有一个在滚动
            {
                lock (LOCK_ITEM)
                {
                    // The lock is held for the whole loop, so a second caller that passed the
                    // outer check blocks here until the loop ends.
                    if (!onRoll)
                    {
                        onRoll = true;
                        while (!breakDown)
                        {
                            Thread.Sleep(15000);//15秒发一次心跳
                            try
                            {
                                // Each cycle waits 15 s, sets a deadline 20 s after the send,
                                // sends a heartbeat with content "0", then waits up to 20 s for
                                // the reply signal.
                                heartBeatStart = DateTime.Now;
                                System.Diagnostics.Debug.WriteLine(ClientName + "_start:" + heartBeatStart.ToString());
                                heartBeatEnd = heartBeatStart.AddMilliseconds(20 * 1000);
                                System.Diagnostics.Debug.WriteLine(ClientName + "_end:" + heartBeatEnd.ToString());
                                SendMsg(DefeatMessage.Types.Type.HeartBeat, "0");

                                heartBeatResetEvent.WaitOne(20 * 1000);//发完心跳后最多等待20秒回复
                                DateTime now = DateTime.Now;
                                System.Diagnostics.Debug.WriteLine(ClientName + "_back:" + now.ToString());
                                // Example: sent at 10:00:00 with a deadline of 10:00:20, a reply
                                // at 10:00:01 wakes the wait early and the loop continues. With no
                                // reply, the wait ends near 10:00:20, now is not before the
                                // deadline, and a timeout is logged. A reply whose content is not
                                // "1" moves the deadline 20 s before its arrival, so it also
                                // counts as a timeout.
                                if (heartBeatEnd > now)
                                    continue;
                                SocketLogger.Error(ClientName + "心跳超时:s_" + heartBeatStart.ToString() + "e_" + heartBeatEnd.ToString()+"n_"+now.ToString());
                                if (ClientDisConnected != null)
                                {
                                    ClientDisConnected(this, EventArgs.Empty);
                                    // The 20 s pause before the next cycle happens only when a
                                    // handler is subscribed.
                                    Thread.Sleep(20 * 1000);
                                }
                            }
                            catch (Exception)
                            {
                            }

                        }
                        // Reached only after Dispose has set breakDown.
                        onRoll = false;
                    }
                }
            }
        }
        /// <summary>
        /// 连接到服务器
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool Connect(IPAddress ip, int port)
        {
            // Ports outside 1000 to 60000 are rejected before any socket work.
            if (port < 1000 || port > 60000)
            {
                throw new SISSException(ClientName + "有效端口范围在1000~60000之间");
            }
            if (_sissClient.IsConnected)
            {
                _sissClient.Close();
            }
            // A new filter and a new frame handler are installed on every Connect call.
            Protobuf.ProtobufReceiveFilter receiveFilter = new Protobuf.ProtobufReceiveFilter();
            _sissClient.Initialize<ProtobufPackageInfo>(receiveFilter, new Action<ProtobufPackageInfo>((info) =>
            {
                switch (info.Type)
                {
                    case DefeatMessage.Types.Type.HeartBeat:
                        string content = info.Body.CallMessage.Content;
                        // A heartbeat reply carries its status in CallMessage.Content: "1" keeps
                        // the deadline, anything else forces a timeout at the loop's next check.
                        if (content != "1")
                        {
                            heartBeatEnd = DateTime.Now.AddMilliseconds(-20 * 1000);
                        }
                        // Signalled after the deadline update, so the loop sees the adjusted value
                        // when it wakes.
                        heartBeatResetEvent.Set();
                        break;
                    // BackMessage frames from the server are ignored.
                    case DefeatMessage.Types.Type.BackMessage:
                        break;
                    case DefeatMessage.Types.Type.CallMessage:
                        // The content is JSON for a BackwardRequest; a null result drops the
                        // frame.
                        BackwardRequest request = JsonConvert.DeserializeObject<BackwardRequest>(info.Body.CallMessage.Content);
                        if (request == null)
                        {
                            break;
                        }
                        BackwardRequestHandler handler = ProcessBackwardRequest;
                        if (handler != null)
                        {
                            handler(this, request);
                        }
                        break;
                    case DefeatMessage.Types.Type.Ban:
                        string newClientIp = info.Body.CallMessage.Content;
                        SocketLogger.Error(ClientName+ "因为有新的客户端用相同的账号信息登录，服务器将当前客户端踢下线，新客户端IP：" + newClientIp);
                        if (ClientBanned!= null) ClientBanned(this,new BanEventArgs(newClientIp));
                        // Stops heartbeats and closes the socket from within the receive handler,
                        // after the ban event has been raised.
                        Dispose();
                        break;
                }
            }));
            IPEndPoint endpoint = new IPEndPoint(ip, port);
            bool connected = false;
            try
            {
                // .Result blocks the caller until the connect finishes; an exception is logged and
                // leaves connected false.
                connected = _sissClient.ConnectAsync(endpoint).Result;
            }
            catch (Exception ex)
            {
                SocketLogger.Error(ClientName + "客户端端连接失败", ex);
            }
            if (connected)
            {
                // The heartbeat thread is created only once per instance; later reconnects do not
                // start another one.
                if (heartBeatThread == null)//发送心跳协程
                {
                    //使用单线程滚动心跳,避免影响到APP的操作
                    heartBeatThread = new Thread(RollHeartBeat);
                    heartBeatThread.Start();
                }
            }
            return connected;
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="msg"></param>
        public void SendMsg(DefeatMessage.Types.Type msgType, string msg)
        {
            // While disconnected the message, heartbeats included, is dropped without error.
            if (!_sissClient.IsConnected)
                return;
            DefeatMessage message = BuildMessage(msgType, msg);
            // Types other than the four that BuildMessage handles produce no message, so nothing
            // is sent.
            if (message == null)
            {
                return;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                CodedOutputStream output = CodedOutputStream.CreateInstance(stream);
                // WriteMessageNoTag writes the varint length before the body, which is the framing
                // ProtobufReceiveFilter reads on the other side.
                output.WriteMessageNoTag(message);
                output.Flush();
                byte[] data = stream.ToArray();
                lock (LOCK_ITEM_SEND)
                {
                    _sissClient.Send(new ArraySegment<byte>(data));
                }
            }
        }
        /// <summary>
        /// 回复后台请求
        /// </summary>
        /// <param name="replyResponse"></param>

        public void ReplyBackwardRequest(BackwardResponse replyResponse)
        {
            // Replies are serialized to JSON and sent as ZipBackMessage, so BuildMessage gzips the
            // text first.
            string content = JsonConvert.SerializeObject(replyResponse);
            SendMsg(DefeatMessage.Types.Type.ZipBackMessage, content);
        }

        /// <summary>
        /// BackMessage and ZipBackMessage fill the BackMessage field, while CallMessage and
        /// HeartBeat fill the CallMessage field; any other type returns null.
        /// </summary>
        private DefeatMessage BuildMessage(DefeatMessage.Types.Type msgType, string msg)
        {
            if (msgType == DefeatMessage.Types.Type.BackMessage)
            {
                BackMessage backMessage = BackMessage.CreateBuilder().SetContent(msg).Build();
                DefeatMessage message = DefeatMessage.CreateBuilder().SetType(DefeatMessage.Types.Type.BackMessage).SetBackMessage(backMessage).Build();
                return message;
            }
            else if (msgType == DefeatMessage.Types.Type.ZipBackMessage)
            {
                string content = ZipUtil.GZipCompressString(msg);
                BackMessage backMessage = BackMessage.CreateBuilder().SetContent(content).Build();
                DefeatMessage message = DefeatMessage.CreateBuilder().SetType(DefeatMessage.Types.Type.ZipBackMessage).SetBackMessage(backMessage).Build();
                return message;
            }
            else if (msgType == DefeatMessage.Types.Type.CallMessage)
            {
                CallMessage callMessage = CallMessage.CreateBuilder().SetContent(msg).Build();
                DefeatMessage message = DefeatMessage.CreateBuilder().SetType(DefeatMessage.Types.Type.CallMessage).SetCallMessage(callMessage).Build();
                return message;
            }
            else if (msgType == DefeatMessage.Types.Type.HeartBeat)
            {
                CallMessage callMessage = CallMessage.CreateBuilder().SetContent(msg).Build();
                DefeatMessage message = DefeatMessage.CreateBuilder().SetType(DefeatMessage.Types.Type.HeartBeat).SetCallMessage(callMessage).Build();
                return message;
            }
            return null;
        }


        public void Dispose()
        {
            // Set first so the loop stops at its next check even if aborting the thread fails.
            breakDown = true;
            if (heartBeatThread != null)
            {
                try
                {
                    // A failed abort is logged, and Dispose still goes on to close the socket.
                    heartBeatThread.Abort();
                }
                catch (Exception e)
                {
                    SocketLogger.Error(ClientName + "Dispose中，心跳线程终止失败："+e.Message);
                }
            }
            _sissClient.Close();
        }

    }
}
