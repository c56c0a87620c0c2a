/*
 * Wraps one decoded DefeatMessage as a SuperSocket package, keyed by the string name of its
 * message type, with the type also kept as an enum for switching.
 */
using SuperSocket.ProtoBase;
using System;

namespace JALVINO.Client.Protobuf
{
    public class ProtobufPackageInfo : IPackageInfo
    {
        public ProtobufPackageInfo(DefeatMessage.Types.Type type, DefeatMessage body)
        {
            Type = type;
            Key = type.ToString();
            Body = body;
        }
        public string Key { get; private set; }
        public DefeatMessage Body { get; private set; }
        public DefeatMessage.Types.Type Type { get; private set; }
    }
}
