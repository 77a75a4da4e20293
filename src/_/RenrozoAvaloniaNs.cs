namespace Renrozo.Avalonia { }
