/*
 * Exception that carries only a message, handed to the base Exception.
 */
using System;

namespace JALVINO.Client.Exceptions
{
    public class ClientBusinessException : Exception
    {
        public ClientBusinessException(string message)
            : base(message)
        {}
    }
}
