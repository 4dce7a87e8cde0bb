/*
 * FileStream that adds reading and writing of 4-byte integers using BitConverter, in the machine's
 * native byte order.
 */
using System;
using System.IO;
namespace pellaNo.IO
{
    public class gtFileStream : FileStream
    {
        public gtFileStream(string filePath, FileMode fileMode)
            :base(filePath, fileMode)
        {
        }

        public void WriteInt32(int integer)
        {
            var b = BitConverter.GetBytes(integer);
            Write(b, 0, 4);
        }

        public int ReadBytesToInt32()
        {
            var b = new byte[4];
            // The count Read returns is not checked. If fewer than 4 bytes remain, the missing
            // bytes stay zero in the result.
            Read(b, 0, 4);
            return BitConverter.ToInt32(b, 0);
        }
    }
}
