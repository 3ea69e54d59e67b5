namespace StuntmanLauncher;

/// <summary>Well-known locations.</summary>
public static class GamePaths
{
    /// <summary>The game's title id.</summary>
    public const string TitleId = "545107F4";

    /// <summary>Resolves the user folder, honouring the config override.</summary>
    public static string UserFolder(ConfigFile cfg)
    {
        string? custom = cfg.GetRaw("user_data_root");
        // Any non-empty override is returned as written, without checking that the folder exists;
        // empty falls back to Documents.
        if (!string.IsNullOrEmpty(custom)) return custom;

        string mydocs = System.Environment.GetFolderPath(
            System.Environment.SpecialFolder.MyDocuments);
        return System.IO.Path.Combine(mydocs, "stuntman");
    }
}
