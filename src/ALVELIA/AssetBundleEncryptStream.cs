/*
 * Reads and writes a file through FileStream while XOR-ing every byte with a one-byte key. Data
 * written through one instance reads back unchanged through another instance that uses the same
 * key, because XOR with the same key undoes itself.
 */
using System.IO;

namespace ALVELIA
{
    public class AssetBundleEncryptStream : FileStream
    {
        byte key;

        public AssetBundleEncryptStream(byte key, string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, bool useAsync) : base(path, mode, access, share, bufferSize, useAsync)
        {
            this.key = key;
        }

        public AssetBundleEncryptStream(byte key, string path, FileMode mode) : base(path, mode)
        {
            this.key = key;
        }



        public override int Read(byte[] array, int offset, int count)
        {
            // The loop covers only the bytes actually read, not count, so a short read at end of
            // file leaves the rest of the buffer untouched. With key 0x5A, a stored 0x1B reads
            // back as 0x41.
            var index = base.Read(array, offset, count);
            for (int i = offset; i < offset + index; i ++)
            {
                array[i] = (byte)(array[i] ^ key);
            }
            return index;
        }

        public override void Write(byte[] array, int offset, int count)
        {
            // A scrambled copy of the range is written, so the caller's buffer is left as it was.
            byte[] masked = new byte[count];
            for (int i = 0; i < count; i++)
            {
                masked[i] = (byte)(array[offset + i] ^ key);
            }

            base.Write(masked, 0, count);
        }
    }
}
