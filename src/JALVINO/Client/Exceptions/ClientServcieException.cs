/*
 * Exception that carries only a message, handed to the base Exception.
 */
using System;

namespace JALVINO.Client.Exceptions
{
    public class ClientServcieException : Exception
    {
        public ClientServcieException(string message)
            : base(message)
        { }
    }
}
