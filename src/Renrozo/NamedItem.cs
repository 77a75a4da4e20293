/*
 * Holds a pair of string values, name and value, that start empty and raise PropertyChanged on
 * every assignment so bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renrozo;

public class NamedItem : INotifyPropertyChanged, IDisposable
{
    private string _name = string.Empty;
    private string _value = string.Empty;

    /// <summary>
    /// Setters notify even when the new value equals the old one; CallerMemberName supplies "Name"
    /// or "Value" as the property name.
    /// </summary>
    public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }
    public string Value { get => _value; set { _value = value; OnPropertyChanged(); } }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Dispose()
    {
    }
}
