// Stand-in for SuperSocket.ProtoBase (not served here): the package and receive filter types that
// EasyClient runs received bytes through. Only the members that this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SuperSocket.ProtoBase
{
    /// <summary>
    /// A package decoded by a receive filter.
    /// </summary>
    public interface IPackageInfo
    {
    }

    public enum FilterState
    {
        Normal,
        Error
    }

    /// <summary>
    /// Decodes packages from the received bytes.
    /// </summary>
    public interface IReceiveFilter<TPackageInfo> where TPackageInfo : IPackageInfo
    {
        /// <summary>
        /// Gives the first package in data, or null while it is incomplete; rest is the count of
        /// bytes after the package.
        /// </summary>
        TPackageInfo Filter(BufferList data, out int rest);
    }

    /// <summary>
    /// The received bytes that no package has taken yet.
    /// </summary>
    public class BufferList : List<ArraySegment<byte>>
    {
        public int Total
        {
            get { return this.Sum(segment => segment.Count); }
        }
    }

    /// <summary>
    /// Reads the bytes of a BufferList from its start.
    /// </summary>
    public class BufferStream : MemoryStream
    {
        public void Initialize(BufferList data)
        {
            SetLength(0);
            foreach (ArraySegment<byte> segment in data)
            {
                Write(segment.Array, segment.Offset, segment.Count);
            }
            Position = 0;
        }
    }
}
