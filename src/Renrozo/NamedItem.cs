using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renrozo;

public class NamedItem : INotifyPropertyChanged, IDisposable
{
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // The name is filled in from the calling member when none is given, so a setter can call
        // this with no argument.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Dispose()
    {
    }
}
