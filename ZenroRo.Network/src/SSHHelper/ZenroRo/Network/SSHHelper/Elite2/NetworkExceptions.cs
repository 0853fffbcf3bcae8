/*
 * Defines two ApplicationException types: one records the address and port in its Data dictionary,
 * and the other signals device command failures raised by ElitePiCommands.
 */
using System;

namespace ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2
{
    public class NetworkException : ApplicationException
    {
        public NetworkException(string message, string address, string port, Exception innerException) : base(message, innerException)
        {
            Data.Add("Address", address);
            Data.Add("Port", port);
        }
    }

    public class SerialProtocolException : ApplicationException
    {
        public SerialProtocolException(string message, Exception innerException) :base(message, innerException)
        {

        }
    }

}
