/// <summary>
/// Result codes of the framework's file, collection and web calls (gtFileHeader.Read,
/// gtRequest.Send, gtHashTable). Success is the only value that means the call worked.
/// </summary>
public enum gtErrorCode
{
    Success = 0,
    /// <summary>The data handed in was missing or of the wrong kind.</summary>
    BadData,
    /// <summary>A handle or key that does not refer to anything.</summary>
    BadHandle,
    /// <summary>The call is not allowed in the object's present state.</summary>
    BadOperation,
    /// <summary>The key is already present.</summary>
    Duplicate,
    /// <summary>A URL without http:// or https://.</summary>
    MalformedUrl,
    /// <summary>A file whose header tag is not one of the framework's.</summary>
    NotBlFile
}
