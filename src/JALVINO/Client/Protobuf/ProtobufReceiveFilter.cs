/*
 * Splits the incoming byte stream into frames made of a varint length prefix followed by that many
 * bytes of a DefeatMessage. Filter returns null until a whole frame is buffered. Once a frame is
 * complete, it parses the frame and reports through rest how many bytes after it are left for the
 * next call.
 */
using Google.ProtocolBuffers;
using SuperSocket.ProtoBase;
using System;
using System.Linq;

namespace JALVINO.Client.Protobuf
{
    public class ProtobufReceiveFilter : IReceiveFilter<ProtobufPackageInfo>
    {
        public ProtobufPackageInfo Filter(BufferList data, out int rest)
        {
            rest = 0;
            // While every byte so far has the varint continuation bit, the length prefix is still
            // incomplete and there is no package yet.
            if (data.SelectMany(bytes => bytes).All(b => b >= 0x80))
                return null;
            BufferStream stream = new BufferStream();
            stream.Initialize(data);
            CodedInputStream input = CodedInputStream.CreateInstance(stream);
            // After the prefix is read, input.Position is its size: a 300-byte body has a 2-byte
            // prefix, so start is 302.
            int length = (int)input.ReadRawVarint32();
            // A zero length, or a value that turns negative when cast to int, gives no package.
            if (length <= 0)
                return null;
            int total = data.Total;
            int start = length + (int)input.Position;
            // Example: with 310 bytes buffered and start at 302, the frame is parsed and rest is
            // 8; with only 250 bytes, null is returned and the data waits for more.
            if (total >= start)
            {
                rest = total - start;
                byte[] buffer = input.ReadRawBytes(length);
                DefeatMessage message = DefeatMessage.ParseFrom(buffer);
                ProtobufPackageInfo info = new ProtobufPackageInfo(message.Type,message);
                return info;
            }
            return null;
        }

        public IReceiveFilter<ProtobufPackageInfo> NextReceiveFilter { get; protected set; }

        public FilterState State { get; protected set; }

        public void Reset()
        {
            NextReceiveFilter = null;
            State = FilterState.Normal;
        }
    }
}
