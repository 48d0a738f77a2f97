namespace ExtensibleDialog
{
    /// <summary>The Win32 OPENFILENAME structure SaveFileDialog keeps a field of; nothing reads its fields here.</summary>
    internal struct OpenFileName
    {
    }
}
