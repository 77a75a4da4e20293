/*
 * Declares NotNullCollection, a public class with no members.
 */
namespace Renrozo.Desktop
{
    public class NotNullCollection
    {
    }
}
