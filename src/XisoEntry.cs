namespace StuntmanLauncher;

/// <summary>An entry of a disc image: its path, whether it is a directory, its first sector and its size.</summary>
public sealed record XisoEntry(string Path, bool IsDirectory, uint Sector, uint Size);
