/*
 * Holds the app's fixed colour palette as nested static classes. Each class has Normal, Dark and
 * Light shades, parsed from hex strings when that class is first used.
 */
using Avalonia.Media;

namespace Renrozo.Styling;

public class Colors
{
    public static class Blue
    {
        /// <summary>
        /// Color.Parse runs in the static initializer, so an unparseable string would surface as a
        /// TypeInitializationException on first access to the class.
        /// </summary>
        public static Color Normal = Color.Parse("#1278ff");
        public static Color Dark = Color.Parse("#0456b8");
        public static Color Light = Color.Parse("#5198ff");
    }

    public static class Gray
    {
        public static Color Normal = Color.Parse("#836b7a");
        public static Color Dark = Color.Parse("#4f3f47");
        public static Color Light = Color.Parse("#a79e9a");
        
        public static Color TransparentDark = Color.Parse("#4f3f47");
        public static Color TransparentLight = Color.Parse("#a79e9a");
    }

    public static class Red
    {
        public static Color Normal = Color.Parse("#f40538");
        public static Color Dark = Color.Parse("#ae044b");
        public static Color Light = Color.Parse("#ff788f");
    }

    public static class Usc
    {
        public static Color Normal = Color.Parse("#ff8f00");
        public static Color Dark = Color.Parse("#7b3300");
        public static Color Light = Color.Parse("#ffcc84");
    }
}
