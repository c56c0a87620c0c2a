/*
 * Event data carrying one settable message string for a client ban.
 */
using System;

namespace JALVINO.Client
{
    public class BanEventArgs : EventArgs
    {
        public BanEventArgs(string msg)
        {
            this.Message = msg;
        }
        public string Message { get; set; }
    }
}
