/*
 * Static helpers that zlib- or gzip-compress and decompress byte arrays or gtBuffer contents
 * through Ionic.Zlib. A CompressionType matching neither ZLib nor GLib leaves the result null. The
 * two-argument buffer Uncompress expects the data to begin with a 4-byte uncompressed size, reads
 * it, and treats the remaining bytes as compressed data.
 */
namespace pellaNo.IO
{
	public static class gtCompression
	{
	    public static byte[] Compress(byte[] data, CompressionType compressType = CompressionType.ZLib)
	    {
			byte[] compress = null;
			if (compressType == CompressionType.ZLib)
			{
				compress = Ionic.Zlib.ZlibStream.CompressBuffer(data);
			}
			else if (compressType == CompressionType.GLib)
			{
				compress = Ionic.Zlib.GZipStream.CompressBuffer(data);
			}

			return compress;
	    }

		public static byte[] Compress(gtBuffer buffer, CompressionType compressType = CompressionType.ZLib)
		{
			// Only the first Size bytes are copied, so spare capacity in the buffer's data array
			// is not compressed.
			byte[] temp = new byte[buffer.Size];
			gtBuffer.MemoryCopy(buffer.Data, 0, temp, 0, buffer.Size);

			byte[] compress = null;
			if (compressType == CompressionType.ZLib)
			{
				compress = Ionic.Zlib.ZlibStream.CompressBuffer(temp);
			}
			else if (compressType == CompressionType.GLib)
			{
				compress = Ionic.Zlib.GZipStream.CompressBuffer(temp);
			}

			return compress;
		}

	    /// <summary>
	    /// compressedSize and uncompressedSize are not read here; the Ionic call determines the
	    /// output length itself.
	    /// </summary>
	    public static byte[] Uncompress(byte[] data, int compressedSize, int uncompressedSize, CompressionType compressType = CompressionType.ZLib)
	    {
			byte[] uncompress = null;
			if (compressType == CompressionType.ZLib)
			{
				uncompress = Ionic.Zlib.ZlibStream.UncompressBuffer(data);
			}
			else if (compressType == CompressionType.GLib)
			{
				uncompress = Ionic.Zlib.GZipStream.UncompressBuffer(data);
			}

			return uncompress;
	    }

		public static byte[] Uncompress(gtBuffer buffer, int compressedSize, int uncompressedSize, CompressionType compressType = CompressionType.ZLib)
		{
			// Reads compressedSize bytes from the buffer's current read position.
			byte[] data = buffer.ReadBytes(compressedSize);
			return Uncompress(data, compressedSize, uncompressedSize, compressType);
		}

		public static byte[] Uncompress(gtBuffer buffer, int compressedSize, CompressionType compressType = CompressionType.ZLib)
		{
			buffer.BeginRead();
			var uncompressedSize = buffer.ReadInt32();
			var extraDataSize = 4;
			// The 4-byte size header counts toward compressedSize. For example, 104 bytes in total
			// leaves 100 compressed bytes to read after the size.
			var newSize = compressedSize - extraDataSize;

			return Uncompress(buffer, newSize, uncompressedSize, compressType);
		}
	}
}
