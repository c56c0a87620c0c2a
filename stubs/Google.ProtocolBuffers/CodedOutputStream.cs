// Stand-in for CodedOutputStream and IMessageLite of the protobuf-csharp-port runtime (NuGet
// Google.ProtocolBuffers, not served here). Only the members that this project calls; varints,
// tags and strings are encoded by the served Google.Protobuf.
using System.IO;
using Google.Protobuf;

namespace Google.ProtocolBuffers
{
    /// <summary>
    /// A message that writes its fields to a CodedOutputStream.
    /// </summary>
    public interface IMessageLite
    {
        void WriteTo(CodedOutputStream output);
    }

    /// <summary>
    /// Writes the fields of messages, and whole messages with a length prefix, to a stream.
    /// </summary>
    public sealed class CodedOutputStream
    {
        private readonly global::Google.Protobuf.CodedOutputStream output;

        private CodedOutputStream(Stream stream)
        {
            output = new global::Google.Protobuf.CodedOutputStream(stream, true);
        }

        public static CodedOutputStream CreateInstance(Stream output)
        {
            return new CodedOutputStream(output);
        }

        /// <summary>
        /// Writes the message's length as a varint, then the message.
        /// </summary>
        public void WriteMessageNoTag(IMessageLite value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                CodedOutputStream message = CreateInstance(stream);
                value.WriteTo(message);
                message.Flush();
                output.WriteBytes(ByteString.CopyFrom(stream.ToArray()));
            }
        }

        public void WriteMessage(int fieldNumber, IMessageLite value)
        {
            output.WriteTag(fieldNumber, WireFormat.WireType.LengthDelimited);
            WriteMessageNoTag(value);
        }

        public void WriteString(int fieldNumber, string value)
        {
            output.WriteTag(fieldNumber, WireFormat.WireType.LengthDelimited);
            output.WriteString(value);
        }

        public void WriteEnum(int fieldNumber, int value)
        {
            output.WriteTag(fieldNumber, WireFormat.WireType.Varint);
            output.WriteEnum(value);
        }

        public void Flush()
        {
            output.Flush();
        }
    }
}
