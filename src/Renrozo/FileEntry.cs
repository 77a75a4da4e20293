/*
 * Pairs a file path with a display name that is computed from the path once, at construction;
 * later changes to FilePath leave Name unchanged.
 */
using System.ComponentModel;

namespace Renrozo;

public class FileEntry : INotifyPropertyChanged
{
    public string Name { get; set; }
    public string FilePath { get; set; }
    public event PropertyChangedEventHandler? PropertyChanged;

    public FileEntry(string path)
    {
        this.FilePath = path;
        this.Name = global::Models.TagNames.FileName(path);
    }
}
