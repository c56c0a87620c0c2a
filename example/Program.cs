/*
 * Runs a client that connects with the IP, port and key given on the command line and answers the
 * server's Calc.Add calls with the sum of their arguments. The main thread then blocks on one
 * ManualResetEvent. Both the ban handler and a background thread waiting for Enter set that event,
 * so whichever comes first ends the wait. Leaving the using block then disposes the manager.
 */
using System;
using System.Linq;
using System.Threading;
using JALVINO.Client;
using JALVINO.Client.Exceptions;
using Newtonsoft.Json.Linq;

namespace Example
{
    /// <summary>
    /// Serves Calc.Add, the sum of its arguments; any other call is refused.
    /// </summary>
    public class CalcServices : IClientServiceContainer
    {
        public object GetServiceResult(string interfaceName, string methodName, params JToken[] pars)
        {
            if (interfaceName == "Calc" && methodName == "Add")
            {
                // Each argument goes through the explicit long conversion of JToken, so the
                // arguments 1, 2 and 3 give 6.
                return pars.Sum(par => (long)par);
            }
            throw new ClientServcieException("No service " + interfaceName + "." + methodName);
        }

        public bool CheckServerOnline()
        {
            // Always true, so this client never reports the server as down.
            return true;
        }
    }

    /// <summary>
    /// Example IP PORT KEY: connects to the server and serves its calls until Enter or a ban.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ManualResetEvent stop = new ManualResetEvent(false);
            // The key in args[2] is also used as the client name; fewer than three arguments, or a
            // port that is not a number, throws before any connection is made.
            using (ClientSocketManager manager = new ClientSocketManager(args[0], int.Parse(args[1]), args[2], new CalcServices()))
            {
                manager.ClientName = args[2];
                manager.OnlineStateChanged += (sender, e) => Console.WriteLine("Online: " + e.Online);
                manager.ClientBanned += (sender, e) =>
                {
                    Console.WriteLine("Banned, the key is now used from " + e.Message);
                    stop.Set();
                };
                manager.Connect();
                Console.WriteLine("Press Enter to stop.");
                // A background thread, so a ReadLine still waiting after a ban does not keep the
                // process alive.
                new Thread(() =>
                {
                    Console.ReadLine();
                    stop.Set();
                }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
        }
    }
}
