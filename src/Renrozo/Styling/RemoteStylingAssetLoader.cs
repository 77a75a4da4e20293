/*
 * Declares a static styling asset loader, importing ThemeColors members for unqualified use.
 */
using System.Net.Http;
using Avalonia.Media;
using Avalonia.Platform;
using static Renrozo.Styling.ThemeColors;

namespace Renrozo.Styling;

public static class RemoteStylingAssetLoader
{
}
