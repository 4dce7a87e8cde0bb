/// <summary>
/// Stream format used by gtCompression: zlib framing or gzip.
/// </summary>
public enum CompressionType
{
	ZLib,
	GLib
}
