// Plain stand-in for the server that JALVINO.Client connects to; the real server is not part of
// this project. It speaks the client's framing with the project's own message classes and does
// only what the client expects of a server.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.ProtocolBuffers;
using JALVINO.BCP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SissServer
{
    /// <summary>
    /// Listens on 127.0.0.1, takes each connection's first CallMessage as its client key, bans the
    /// older connection of a key that comes online again, answers heartbeats and prints replies.
    /// </summary>
    public class Server
    {
        private readonly TcpListener listener;
        private readonly Action<string> print;
        private readonly Dictionary<string, TcpClient> clients = new Dictionary<string, TcpClient>();
        private int lastId = 0;
        private string beatAnswer = "1";

        public Server(int port, Action<string> print)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.print = print;
        }

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]), Console.WriteLine);
            server.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    server.Command(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        public void Start()
        {
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        /// <summary>
        /// "call KEY JSONARRAY" sends that client a BackwardRequest, "close KEY" ends its
        /// connection and "beat TEXT" makes later heartbeat answers carry TEXT.
        /// </summary>
        public void Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3);
            switch (words[0])
            {
                case "call":
                    BackwardRequest request = new BackwardRequest
                    {
                        Id = Interlocked.Increment(ref lastId).ToString(),
                        ClientId = words[1],
                        RequestData = JToken.Parse(words[2])
                    };
                    Send(Holder(words[1]), DefeatMessage.Types.Type.CallMessage, JsonConvert.SerializeObject(request));
                    break;
                case "close":
                    Holder(words[1]).Close();
                    break;
                case "beat":
                    beatAnswer = line.Substring("beat ".Length);
                    break;
            }
        }

        private TcpClient Holder(string key)
        {
            lock (clients)
            {
                return clients[key];
            }
        }

        private void Serve(TcpClient client)
        {
            string key = null;
            try
            {
                CodedInputStream input = CodedInputStream.CreateInstance(client.GetStream());
                while (true)
                {
                    DefeatMessage message = DefeatMessage.ParseFrom(input.ReadRawBytes((int)input.ReadRawVarint32()));
                    switch (message.Type)
                    {
                        case DefeatMessage.Types.Type.CallMessage:
                            if (key == null)
                            {
                                key = message.CallMessage.Content;
                                Online(key, client);
                            }
                            break;
                        case DefeatMessage.Types.Type.HeartBeat:
                            print(key + " beat " + message.CallMessage.Content);
                            Send(client, DefeatMessage.Types.Type.HeartBeat, beatAnswer);
                            break;
                        case DefeatMessage.Types.Type.ZipBackMessage:
                            print(key + " reply " + Unzip(message.BackMessage.Content));
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // The connection has ended.
            }
            lock (clients)
            {
                TcpClient holder;
                if (key != null && clients.TryGetValue(key, out holder) && holder == client)
                {
                    clients.Remove(key);
                }
            }
            client.Close();
            print(key + " offline");
        }

        /// <summary>
        /// Holds the connection under its key; an older connection with the key gets a Ban with the
        /// new one's IP.
        /// </summary>
        private void Online(string key, TcpClient client)
        {
            IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
            print(key + " online from " + remote);
            TcpClient older;
            lock (clients)
            {
                clients.TryGetValue(key, out older);
                clients[key] = client;
            }
            if (older != null)
            {
                try
                {
                    Send(older, DefeatMessage.Types.Type.Ban, remote.Address.ToString());
                }
                catch (Exception)
                {
                    // The older connection has ended already.
                }
            }
        }

        private static void Send(TcpClient client, DefeatMessage.Types.Type type, string content)
        {
            CallMessage callMessage = CallMessage.CreateBuilder().SetContent(content).Build();
            DefeatMessage message = DefeatMessage.CreateBuilder().SetType(type).SetCallMessage(callMessage).Build();
            lock (client)
            {
                CodedOutputStream output = CodedOutputStream.CreateInstance(client.GetStream());
                output.WriteMessageNoTag(message);
                output.Flush();
            }
        }

        private static string Unzip(string content)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(Convert.FromBase64String(content)), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(zip))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
