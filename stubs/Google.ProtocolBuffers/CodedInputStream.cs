// Stand-in for CodedInputStream of the protobuf-csharp-port runtime (NuGet Google.ProtocolBuffers,
// not served here). Only the members that this project calls; varints, tags and strings are
// decoded by the served Google.Protobuf.
using System;
using System.IO;

namespace Google.ProtocolBuffers
{
    /// <summary>
    /// Reads varints, raw bytes and the fields of a message from a stream.
    /// </summary>
    public sealed class CodedInputStream
    {
        private readonly OneByteStream source;
        private readonly global::Google.Protobuf.CodedInputStream input;

        private CodedInputStream(Stream stream)
        {
            source = new OneByteStream(stream);
            input = new global::Google.Protobuf.CodedInputStream(source, true);
        }

        public static CodedInputStream CreateInstance(Stream input)
        {
            return new CodedInputStream(input);
        }

        public static CodedInputStream CreateInstance(byte[] buffer)
        {
            return new CodedInputStream(new MemoryStream(buffer));
        }

        /// <summary>
        /// The number of bytes read since the stream was created.
        /// </summary>
        public int Position
        {
            get { return (int)source.Count; }
        }

        public uint ReadRawVarint32()
        {
            return input.ReadUInt32();
        }

        public byte[] ReadRawBytes(int size)
        {
            byte[] bytes = new byte[size];
            for (int read = 0; read < size; read++)
            {
                if (source.Read(bytes, read, 1) == 0)
                {
                    throw new EndOfStreamException();
                }
            }
            return bytes;
        }

        /// <summary>
        /// Reads the next field tag; false at the end of the input.
        /// </summary>
        public bool ReadTag(out uint fieldTag)
        {
            fieldTag = input.ReadTag();
            return fieldTag != 0;
        }

        public string ReadString()
        {
            return input.ReadString();
        }

        public int ReadEnum()
        {
            return input.ReadEnum();
        }

        public byte[] ReadBytes()
        {
            return input.ReadBytes().ToByteArray();
        }

        public void SkipField()
        {
            input.SkipLastField();
        }

        /// <summary>
        /// Passes on one byte a read, so Google.Protobuf never buffers past what it has decoded and
        /// the bytes after a length prefix are still there for ReadRawBytes.
        /// </summary>
        private sealed class OneByteStream : Stream
        {
            private readonly Stream stream;

            public OneByteStream(Stream stream)
            {
                this.stream = stream;
            }

            public long Count { get; private set; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = stream.Read(buffer, offset, Math.Min(count, 1));
                Count += read;
                return read;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { return Count; } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
