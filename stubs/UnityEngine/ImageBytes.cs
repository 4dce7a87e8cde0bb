// Stand-in helper for Unity's Texture2D.EncodeToPNG/EncodeToJPG (internal): small valid image files.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	internal static class ImageBytes
	{
		/// <summary>
		/// A baseline JPEG of one grey pixel: one quantisation table of ones, one-code Huffman tables
		/// (DC difference 0, end of block), and one entropy-coded byte.
		/// </summary>
		internal static byte[] BlankJpeg()
		{
			MemoryStream s = new MemoryStream();
			s.Write(new byte[] { 0xFF, 0xD8 });
			s.Write(new byte[] { 0xFF, 0xDB, 0x00, 0x43, 0x00 });
			for (int i = 0; i < 64; i++)
				s.WriteByte(1);
			s.Write(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 0x08, 0x00, 0x01, 0x00, 0x01, 0x01, 0x01, 0x11, 0x00 });
			foreach (byte tableClass in new byte[] { 0x00, 0x10 })
			{
				s.Write(new byte[] { 0xFF, 0xC4, 0x00, 0x14, tableClass, 0x01 });
				s.Write(new byte[15]);
				s.WriteByte(0x00);
			}
			s.Write(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00 });
			s.WriteByte(0x3F);
			s.Write(new byte[] { 0xFF, 0xD9 });
			return s.ToArray();
		}

		/// <summary>
		/// An RGBA PNG of the given size (at least 1x1), every pixel transparent.
		/// </summary>
		internal static byte[] BlankPng(int width, int height)
		{
			if (width < 1) width = 1;
			if (height < 1) height = 1;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, width);
			WriteBigEndian(header, 4, height);
			header[8] = 8;   // bit depth
			header[9] = 6;   // RGBA
			WriteChunk(png, "IHDR", header);
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + width * 4];   // filter byte 0, then the pixels
				for (int y = 0; y < height; y++)
					z.Write(row, 0, row.Length);
			}
			WriteChunk(png, "IDAT", pixels.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] length = new byte[4];
			WriteBigEndian(length, 0, data.Length);
			s.Write(length);
			byte[] typeBytes = Encoding.ASCII.GetBytes(type);
			s.Write(typeBytes);
			s.Write(data);
			uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
			byte[] crcBytes = new byte[4];
			WriteBigEndian(crcBytes, 0, (int)crc);
			s.Write(crcBytes);
		}

		static uint Crc(uint crc, byte[] data)
		{
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return crc;
		}

		static void WriteBigEndian(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}
	}
}
