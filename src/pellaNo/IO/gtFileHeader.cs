/*
 * Reads and writes a binary file header, through either gtBuffer or BinaryWriter/BinaryReader.
 * Read picks a layout from the 4-character tag. With UnityFileHeaderTag, five ints follow the tag
 * directly (24 bytes in all). With FileHeaderTag, 4 bytes are skipped after version and 16 before
 * timestamp (44 bytes in all). Both writers emit the stored tag followed by the five ints, with no
 * padding. An unrecognized tag returns NotBlFile and leaves the other fields as they were.
 */
using System.IO;
using pellaNo.Manager;

namespace pellaNo.IO
{
	public class gtFileHeader
	{
		public string headerTag = string.Empty;
		public int dataCode;
		public int version;
		public int fileSize;
		public int fileFlag;
		public int timestamp;


		public void Write(gtBuffer buffer)
		{
			buffer.AppendValue(headerTag, -1);
			buffer.AppendValue(dataCode);
			buffer.AppendValue((int)version);
			buffer.AppendValue(fileSize);
			buffer.AppendValue(fileFlag);
			buffer.AppendValue(timestamp);
		}

		public void Write(BinaryWriter writer)
		{
			// Indexing needs a tag of at least four characters; any characters past the fourth are
			// not written.
			writer.Write(headerTag[0]);
			writer.Write(headerTag[1]);
			writer.Write(headerTag[2]);
			writer.Write(headerTag[3]);
			writer.Write(dataCode);
			writer.Write(version);
			writer.Write(fileSize);
			writer.Write(fileFlag);
			writer.Write(timestamp);
		}

		public gtErrorCode Read(gtBuffer buffer)
		{
			// The tag is read first because it decides which layout follows.
			headerTag = buffer.ReadString(4);

			if (headerTag == gtFileManager.UnityFileHeaderTag)
			{
				dataCode = buffer.ReadInt32();
				version = buffer.ReadInt32();
				fileSize = buffer.ReadInt32();
				fileFlag = buffer.ReadInt32();
				timestamp = buffer.ReadInt32();
			}
			else if (headerTag == gtFileManager.FileHeaderTag)
			{
				dataCode = buffer.ReadInt32();
				version = buffer.ReadInt32();
				// These 4 bytes are skipped and not kept in any field.
				buffer.Increment(4);
				fileSize = buffer.ReadInt32();
				fileFlag = buffer.ReadInt32();
				// Another 16 bytes are skipped; they have no field in this class.
				buffer.Increment(16);
				timestamp = buffer.ReadInt32();
			}
			else
			{
				return gtErrorCode.NotBlFile;
			}

			return gtErrorCode.Success;
		}

		public gtErrorCode Read(BinaryReader reader)
		{
			headerTag = new string(reader.ReadChars(4));

			if (headerTag == gtFileManager.UnityFileHeaderTag)
			{
				dataCode = reader.ReadInt32();
				version = reader.ReadInt32();
				fileSize = reader.ReadInt32();
				fileFlag = reader.ReadInt32();
				timestamp = reader.ReadInt32();
			}
			else if (headerTag == gtFileManager.FileHeaderTag)
			{
				dataCode = reader.ReadInt32();
				version = reader.ReadInt32();
				// The discarded ReadInt32 and ReadBytes(16) match the skips in the gtBuffer
				// version, keeping both readers aligned.
				reader.ReadInt32();
				fileSize = reader.ReadInt32();
				fileFlag = reader.ReadInt32();
				reader.ReadBytes(16);
				timestamp = reader.ReadInt32();
			}
			else
			{
				return gtErrorCode.NotBlFile;
			}

			return gtErrorCode.Success;
		}
	}
}
