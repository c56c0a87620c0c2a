// Stand-in for the descriptor types, FieldAccessorTable and ExtensionRegistry of the
// protobuf-csharp-port runtime (NuGet Google.ProtocolBuffers, not served here). Only the members
// that this project calls; the descriptor bytes are parsed by the served Google.Protobuf.
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;

namespace Google.ProtocolBuffers
{
    /// <summary>
    /// Extensions registered for a file; the project's files register none.
    /// </summary>
    public sealed class ExtensionRegistry
    {
    }

    namespace FieldAccess
    {
        /// <summary>
        /// The field accessors of a message type; nothing in this project reads them, so it keeps none.
        /// </summary>
        public sealed class FieldAccessorTable<TMessage, TBuilder>
        {
            public FieldAccessorTable(Descriptors.MessageDescriptor descriptor, string[] propertyNames)
            {
            }
        }
    }

    namespace Descriptors
    {
        /// <summary>
        /// A message type named in a .proto file.
        /// </summary>
        public sealed class MessageDescriptor
        {
            internal MessageDescriptor(global::Google.Protobuf.Reflection.MessageDescriptor descriptor)
            {
                Name = descriptor.Name;
            }

            public string Name { get; private set; }
        }

        /// <summary>
        /// A .proto file, built from its serialized FileDescriptorProto.
        /// </summary>
        public sealed class FileDescriptor
        {
            public delegate ExtensionRegistry InternalDescriptorAssigner(FileDescriptor descriptor);

            private FileDescriptor(global::Google.Protobuf.Reflection.FileDescriptor descriptor)
            {
                MessageTypes = descriptor.MessageTypes.Select(type => new MessageDescriptor(type)).ToList();
            }

            public IList<MessageDescriptor> MessageTypes { get; private set; }

            /// <summary>
            /// Builds the file from its descriptor bytes, then hands it to the assigner.
            /// </summary>
            public static void InternalBuildGeneratedFileFrom(byte[] descriptorData, FileDescriptor[] dependencies,
                InternalDescriptorAssigner descriptorAssigner)
            {
                global::Google.Protobuf.Reflection.FileDescriptor file = global::Google.Protobuf.Reflection.FileDescriptor
                    .BuildFromByteStrings(new[] { ByteString.CopyFrom(descriptorData) }).Single();
                descriptorAssigner(new FileDescriptor(file));
            }
        }
    }
}
