// Stand-in for the few WinRT foundation types that the Bluetooth stand-in and the program use:
// event handlers, buffers and their conversion to and from byte arrays. Not the real API.
using System;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    internal class ByteBuffer : IBuffer
    {
        internal byte[] Bytes;
    }
}

namespace Windows.Security.Cryptography
{
    using Windows.Storage.Streams;

    public static class CryptographicBuffer
    {
        public static IBuffer CreateFromByteArray(byte[] value) => new ByteBuffer { Bytes = (byte[])value.Clone() };

        public static void CopyToByteArray(IBuffer buffer, out byte[] value) => value = (byte[])((ByteBuffer)buffer).Bytes.Clone();
    }
}
