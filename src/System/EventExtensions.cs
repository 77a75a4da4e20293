using System.ComponentModel;
using System.Reflection;

namespace System
{
    public static partial class EventExtensions
    {
        /// <summary>
        /// Removes the handlers that the object's handler list (its Events property, of type T)
        /// keeps under the key held by the given field.
        /// </summary>
        private static void RemoveEventHandlers<T>(object @object, FieldInfo keyField)
            where T : class
        {
            var key = keyField.GetValue(@object);
            var handlers = @object.GetType().GetProperty("Events", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(@object) as T as EventHandlerList;
            if (key != null && handlers?[key] is { } handler)
            {
                handlers.RemoveHandler(key, handler);
            }
        }
    }
}
