using System;
using System.Text;

/// <summary>
/// A growable byte buffer with a write end and a read position, for the framework's binary files
/// (gtFileHeader, gtCompression). Numbers are little-endian 32-bit, as gtFileStream writes them;
/// strings are their UTF-8 bytes with no length in front, so the reader must know the length.
/// </summary>
public class gtBuffer
{
    #region Fields

    byte[] data;
    int size;
    int readPosition;

    #endregion

    /// <summary>
    /// An empty buffer to write into.
    /// </summary>
    public gtBuffer()
    {
        data = new byte[64];
    }

    #region Properties

    /// <summary>
    /// The underlying bytes; only the first Size of them are written (the array may be longer).
    /// </summary>
    public byte[] Data
    {
        get { return data; }
    }

    /// <summary>
    /// The number of bytes written.
    /// </summary>
    public int Size
    {
        get { return size; }
    }

    #endregion

    #region Writing

    /// <summary>
    /// Appends a little-endian 32-bit number.
    /// </summary>
    public void AppendValue(int value)
    {
        EnsureCapacity(size + 4);
        data[size] = (byte)value;
        data[size + 1] = (byte)(value >> 8);
        data[size + 2] = (byte)(value >> 16);
        data[size + 3] = (byte)(value >> 24);
        size += 4;
    }

    /// <summary>
    /// Appends the string's UTF-8 bytes: all of them when length is negative, otherwise exactly
    /// length bytes (cut, or padded with zeros).
    /// </summary>
    public void AppendValue(string value, int length)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
        int count = length < 0 ? bytes.Length : length;
        EnsureCapacity(size + count);
        Array.Clear(data, size, count);
        MemoryCopy(bytes, 0, data, size, Math.Min(count, bytes.Length));
        size += count;
    }

    #endregion

    #region Reading

    /// <summary>
    /// Moves the read position back to the start.
    /// </summary>
    public void BeginRead()
    {
        readPosition = 0;
    }

    /// <summary>
    /// Skips count bytes.
    /// </summary>
    public void Increment(int count)
    {
        CheckRead(count);
        readPosition += count;
    }

    public int ReadInt32()
    {
        CheckRead(4);
        int value = data[readPosition] | (data[readPosition + 1] << 8) | (data[readPosition + 2] << 16) | (data[readPosition + 3] << 24);
        readPosition += 4;
        return value;
    }

    public byte[] ReadBytes(int count)
    {
        CheckRead(count);
        byte[] bytes = new byte[count];
        MemoryCopy(data, readPosition, bytes, 0, count);
        readPosition += count;
        return bytes;
    }

    /// <summary>
    /// Reads count bytes as a UTF-8 string.
    /// </summary>
    public string ReadString(int count)
    {
        return Encoding.UTF8.GetString(ReadBytes(count));
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Copies count bytes from source (from sourceIndex) to destination (from destinationIndex).
    /// </summary>
    public static void MemoryCopy(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int count)
    {
        Buffer.BlockCopy(source, sourceIndex, destination, destinationIndex, count);
    }

    void EnsureCapacity(int needed)
    {
        if (needed <= data.Length)
        {
            return;
        }

        byte[] larger = new byte[Math.Max(needed, data.Length * 2)];
        MemoryCopy(data, 0, larger, 0, size);
        data = larger;
    }

    void CheckRead(int count)
    {
        if (count < 0 || readPosition + count > size)
        {
            throw new gtException(string.Format("Cannot read {0} bytes at {1} of a {2}-byte buffer.", count, readPosition, size), gtErrorCode.BadOperation);
        }
    }

    #endregion
}
