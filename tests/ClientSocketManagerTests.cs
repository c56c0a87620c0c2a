using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using SissServer;
using Xunit;

namespace JALVINO.Client.Tests
{
    /// <summary>
    /// Drives ClientSocketManager against the stand-in server, each test on a port of its own.
    /// </summary>
    public class ClientSocketManagerTests : IDisposable
    {
        private class Services : IClientServiceContainer
        {
            /// <summary>
            /// Volatile, so a change made on the test thread is seen by whatever thread calls
            /// CheckServerOnline.
            /// </summary>
            public volatile bool ServerOnline = true;

            public object GetServiceResult(string interfaceName, string methodName, params JToken[] pars)
            {
                // Echoes the call as text. For example, Calc, Add and the arguments 1 and "x" give
                // Calc.Add(1,x), because a JSON string value's ToString has no quotes.
                return interfaceName + "." + methodName + "(" + string.Join(",", pars.Select(par => par.ToString())) + ")";
            }

            public bool CheckServerOnline()
            {
                return ServerOnline;
            }
        }

        private readonly BlockingCollection<string> printed = new BlockingCollection<string>();
        private readonly BlockingCollection<bool> states = new BlockingCollection<bool>();
        private readonly List<ClientSocketManager> managers = new List<ClientSocketManager>();

        public void Dispose()
        {
            managers.ForEach(manager => manager.Dispose());
        }

        private Server StartServer(int port)
        {
            Server server = new Server(port, printed.Add);
            server.Start();
            return server;
        }

        private ClientSocketManager Manager(int port, string key, Services services)
        {
            ClientSocketManager manager = new ClientSocketManager("127.0.0.1", port, key, services);
            manager.ClientName = key;
            manager.OnlineStateChanged += (sender, e) => states.Add(e.Online);
            managers.Add(manager);
            return manager;
        }

        /// <summary>
        /// The next line the server prints that starts with start, or null when none comes in time.
        /// </summary>
        private string WaitFor(string start, int seconds)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            string line;
            // The timeout is recomputed from the time left on each pass. Math.Max keeps it at 0 or
            // above, because TryTake treats -1 as "wait forever" and rejects other negative
            // values. Lines that do not match are consumed and lost to later calls.
            while (printed.TryTake(out line, Math.Max(0, (int)(deadline - DateTime.Now).TotalMilliseconds)))
            {
                if (line.StartsWith(start))
                {
                    return line;
                }
            }
            return null;
        }

        private bool NextState()
        {
            bool online;
            // A state change must arrive within 20 s, or the test fails here.
            Assert.True(states.TryTake(out online, 20000));
            return online;
        }

        [Fact]
        public void ConnectIdentifiesWithTheClientKey()
        {
            StartServer(15101);
            ClientSocketManager manager = Manager(15101, "shop1", new Services());

            manager.Connect();

            // The server prints the remote IPEndPoint, which formats as address:port.
            Assert.StartsWith("shop1 online from 127.0.0.1:", WaitFor("shop1", 5));
            Assert.True(NextState());
            Assert.True(manager.Online);
        }

        [Fact]
        public void BackwardCallIsAnsweredAndARequestThatIsNoArrayIsNot()
        {
            Server server = StartServer(15102);
            Manager(15102, "calc", new Services()).Connect();
            WaitFor("calc online", 5);

            // The first request is a JSON object, not an array. The single reply expected is
            // ReplyId 2, which shows that it answers the second request, since the server numbers
            // requests from 1.
            server.Command("call calc {\"Calc\":\"Add\"}");
            server.Command("call calc [\"Calc\",\"Add\",1,\"x\"]");

            JObject reply = JObject.Parse(WaitFor("calc reply ", 5).Substring("calc reply ".Length));
            Assert.Equal("2", (string)reply["ReplyId"]);
            Assert.Equal("calc", (string)reply["ClientId"]);
            // ResponseData holds the JSON of the result, so the string result comes back wrapped
            // in quotes.
            Assert.Equal("\"Calc.Add(1,x)\"", (string)reply["ResponseData"]);
        }

        [Fact]
        public void SecondClientWithTheSameKeyBansTheFirst()
        {
            StartServer(15103);
            ClientSocketManager first = Manager(15103, "dup", new Services());
            BlockingCollection<string> banned = new BlockingCollection<string>();
            first.ClientBanned += (sender, e) => banned.Add(e.Message);
            first.Connect();
            WaitFor("dup online", 5);

            // Same key from a second connection: the server bans the older one and sends it the
            // new connection's address.
            Manager(15103, "dup", new Services()).Connect();

            string ip;
            Assert.True(banned.TryTake(out ip, 5000));
            Assert.Equal("127.0.0.1", ip);
            Assert.False(first.Online);
            // The first "dup" line after the ban is the second client's online line. The next 3 s
            // must then bring no further online line, so the banned client stays away.
            Assert.StartsWith("dup online", WaitFor("dup", 5));
            Assert.Null(WaitFor("dup online", 3));
        }

        [Fact]
        public void DroppedLinkReconnectsOnlyWhenTheServerIsReportedOnline()
        {
            Server server = StartServer(15104);
            // The server is reported down from the start, yet the first Connect is expected to
            // succeed; only the reconnect after the drop must wait.
            Services services = new Services { ServerOnline = false };
            ClientSocketManager manager = Manager(15104, "back", services);
            manager.Connect();
            WaitFor("back online", 5);
            Assert.True(NextState());

            server.Command("close back");

            Assert.False(NextState());
            // No reconnect for 3 s while the server is reported down; once it is reported up, one
            // must come within 10 s.
            Assert.Null(WaitFor("back online", 3));
            services.ServerOnline = true;
            Assert.NotNull(WaitFor("back online", 10));
            Assert.True(NextState());
            Assert.True(manager.Online);
        }

        [Fact]
        public void HeartbeatKeepsTheLinkOnlineUntilTheAnswerIsNotOne()
        {
            Server server = StartServer(15105);
            ClientSocketManager manager = Manager(15105, "pulse", new Services());
            manager.Connect();
            Assert.True(NextState());

            // Allows up to 20 s for the first heartbeat.
            Assert.NotNull(WaitFor("pulse beat 0", 20));
            Thread.Sleep(1000);
            Assert.True(manager.Online);
            // The server's default answer is "1", and with it no state change may be raised.
            Assert.Empty(states);

            // From here the server answers heartbeats with "2", and the client is expected to go
            // offline.
            server.Command("beat 2");

            Assert.False(NextState());
        }

        [Fact]
        public void PortOutsideTheRangeThrows()
        {
            // Connect rejects port 999 with a SISSException; no server is started for this test.
            Assert.Throws<SISSException>(() => Manager(999, "port", new Services()).Connect());
        }

        [Fact]
        public void DisposeStopsTheReconnects()
        {
            ClientSocketManager manager = Manager(15107, "gone", new Services());
            // Nothing listens on 15107 yet, so this first attempt fails. A server appears only
            // after Dispose, and it must see no connection within 3 s.
            manager.Connect();

            manager.Dispose();
            StartServer(15107);

            Assert.Null(WaitFor("gone online", 3));
        }

        [Fact]
        public void AppStoppedWhileTheServerIsDownExitsAtOnce()
        {
            // Runs the example under mono with key "down" on a port where no server listens.
            ProcessStartInfo start = new ProcessStartInfo("mono", "Example.exe 127.0.0.1 15108 down")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process example = Process.Start(start))
            {
                // The round after 1 s fails and the next one waits 6 s.
                Thread.Sleep(3000);
                // An empty line acts as Enter, which sets the example's stop event. The process
                // must then exit within 2 s, well before the pending 6 s wait ends.
                example.StandardInput.WriteLine();
                Assert.True(example.WaitForExit(2000));
            }
        }

        [Fact]
        public void LoggerAppendsDatedLinesToTheDaysFile()
        {
            string marker = Guid.NewGuid().ToString();

            SocketLogger.Info("info " + marker);
            SocketLogger.Debug("debug " + marker);
            SocketLogger.Error("error " + marker);

            // The day's file is Log/log plus the date as yyyy-MM-dd. FileShare.ReadWrite lets the
            // read succeed while the logger may still hold the file open for writing.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            string[] lines;
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // The file is shared by every run that day, so only lines holding this run's GUID
                // are counted.
                lines = reader.ReadToEnd().Split('\n').Where(line => line.Contains(marker)).ToArray();
            }
            Assert.Equal(3, lines.Length);
            // Each line starts with $$, then the date and a time with milliseconds after a comma,
            // with the message following directly.
            Assert.Matches(new Regex(@"^\$\$\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3}info " + marker), lines[0]);
            // Splitting on '\n' can leave a '\r' at the end of a line, and TrimEnd removes it.
            Assert.EndsWith("debug " + marker, lines[1].TrimEnd());
            Assert.EndsWith("error " + marker, lines[2].TrimEnd());
        }
    }
}
