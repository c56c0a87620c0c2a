/*
 * Tests that ProtobufReceiveFilter cuts length-prefixed DefeatMessage frames out of received
 * bytes, and that JsonProxy writes and reads a BackwardResponse as JSON. Frame builds the bytes of
 * one frame. Filter wraps the bytes in a one-segment BufferList and hands them to the filter,
 * which returns null until a whole frame is present.
 */
using System;
using System.IO;
using System.Linq;
using Google.ProtocolBuffers;
using JALVINO.BCP;
using JALVINO.Client;
using JALVINO.Client.Protobuf;
using SuperSocket.ProtoBase;
using Xunit;

namespace JALVINO.Client.Tests
{
    public class FramingTests
    {
        /// <summary>
        /// A frame as SISSBackwardClientSide.SendMsg writes it.
        /// </summary>
        private static byte[] Frame(DefeatMessage.Types.Type type, string content)
        {
            CallMessage callMessage = CallMessage.CreateBuilder().SetContent(content).Build();
            DefeatMessage message = DefeatMessage.CreateBuilder().SetType(type).SetCallMessage(callMessage).Build();
            using (MemoryStream stream = new MemoryStream())
            {
                CodedOutputStream output = CodedOutputStream.CreateInstance(stream);
                // WriteMessageNoTag writes the message size as a varint and then the message, so
                // that size is the prefix the filter reads.
                output.WriteMessageNoTag(message);
                // Flush pushes the buffered bytes into the stream; without it ToArray could return
                // fewer bytes.
                output.Flush();
                return stream.ToArray();
            }
        }

        private static ProtobufPackageInfo Filter(byte[] received, out int rest)
        {
            BufferList data = new BufferList { new ArraySegment<byte>(received) };
            return new ProtobufReceiveFilter().Filter(data, out rest);
        }

        [Fact]
        public void FilterGivesOneWholeFrameAndCountsTheBytesAfterIt()
        {
            byte[] beat = Frame(DefeatMessage.Types.Type.HeartBeat, "0");
            // Over 127 bytes, so its length prefix takes two bytes.
            byte[] call = Frame(DefeatMessage.Types.Type.CallMessage, new string('x', 300));
            int rest;

            // One byte short of a whole frame gives no package, and rest is expected to be 0.
            Assert.Null(Filter(call.Take(call.Length - 1).ToArray(), out rest));
            Assert.Equal(0, rest);
            // Cut inside the length prefix.
            Assert.Null(Filter(call.Take(1).ToArray(), out rest));

            // Two frames back to back give only the first, and rest counts every byte of the
            // second.
            ProtobufPackageInfo package = Filter(beat.Concat(call).ToArray(), out rest);
            Assert.Equal(DefeatMessage.Types.Type.HeartBeat, package.Type);
            Assert.Equal("0", package.Body.CallMessage.Content);
            Assert.Equal(call.Length, rest);

            package = Filter(call, out rest);
            Assert.Equal(DefeatMessage.Types.Type.CallMessage, package.Type);
            Assert.Equal(new string('x', 300), package.Body.CallMessage.Content);
            // The message holds no BackMessage, so reading it gives the default instance with
            // empty content.
            Assert.Equal("", package.Body.BackMessage.Content);
            Assert.Equal(0, rest);
        }

        [Fact]
        public void JsonProxyWorksThroughTheNewtonsoftDllInTheBaseFolder()
        {
            BackwardResponse response = new BackwardResponse { ReplyId = "7", ClientId = "shop1", ResponseData = "3" };

            string json = JsonProxy.Instance.SerializeObject(response);

            // The expected text fixes both the property order and the compact formatting, and
            // SerializeObject2 must give the same string.
            Assert.Equal("{\"ReplyId\":\"7\",\"ClientId\":\"shop1\",\"ResponseData\":\"3\"}", json);
            Assert.Equal(json, JsonProxy.Instance.SerializeObject2(response));
            Assert.Equal("shop1", JsonProxy.Instance.DeserializeObject<BackwardResponse>(json).ClientId);
        }
    }
}
