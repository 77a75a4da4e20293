namespace Renrozo;

/// <summary>
/// Where the program keeps its data: the folder named by RENROZO_DATA_DIR, else Renrozo under the
/// user's local application data.
/// </summary>
public static class PathUtils
{
    public static string DataFolder
    {
        get
        {
            var folder = Environment.GetEnvironmentVariable("RENROZO_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StaticValues.assemblyProductName);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    public static string DatabaseFilePath => Path.Combine(DataFolder, "renrozo.db");
    public static string DatabaseFileBackupPath => Path.Combine(DataFolder, "renrozo.backup.db");
}
