using Avalonia;
using Avalonia.Media;

namespace Renrozo.Styling;

public static partial class ThemeColors
{
    
}
