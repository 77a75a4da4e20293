/*
 * Groups small helpers: reflection code that detaches handlers from an object's events, a
 * file-name sanitizer, a JSON converter for nullable longs and a repair routine for malformed
 * JSON. Event removal walks the type hierarchy for each event's backing field. A delegate field is
 * emptied subscriber by subscriber through the event's remove accessor. A field found by its
 * fallback name goes to the generic EventHandlerList overload instead.
 */
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace System
{
    public static partial class EventExtensions
    {
        /// <summary>
        /// A null object, or a name that is not a public event of the runtime type, returns without
        /// doing anything.
        /// </summary>
        public static void RemoveEventHandlers(this object @object, string @event)
        {
            if (@object == null)
            {
                return;
            }

            var type = @object.GetType();
            var trigger = type.GetEvent(@event);

            if (trigger == null)
            {
                return;
            }

            var needReflect = false;
            
            var current = type;
            FieldInfo field = null;
            // Walks up through base types, because GetField on a derived type does not return
            // private fields declared by its base classes.
            while (current != null)
            {
                field = current.GetField(@event, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
       
                if (field != null &&
                    (field.FieldType == typeof(MulticastDelegate) || field.FieldType.IsSubclassOf(typeof(MulticastDelegate))))
                {
                    break;
                }

                // If there is no delegate field, a non-public field named EVENT_ plus the
                // upper-cased name is used instead. For example, Click gives EVENT_CLICK.
                field = current.GetField("EVENT_" + @event.ToUpper(), BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                if (field != null)
                {
                    needReflect = true;
                    break;
                }
                
                current = current.BaseType;
            }
            if (field == null)
            {
                return;
            }

            if (needReflect)
            {
                RemoveEventHandlers<EventHandlerList>(@object, field);
            }
            else
            {
                if (field.GetValue(@object) is not Delegate eventDelegate)
                {
                    return;
                }
                
                // The invocation list is an array taken before removal, so detaching subscribers
                // does not disturb this loop.
                var subscribers = eventDelegate.GetInvocationList();
                foreach (var subscriber in subscribers)
                {
                    trigger.RemoveEventHandler(@object, subscriber);
                }
            }
        }


        /// <summary>
        /// Repeats the search for every public event, with a third fallback name, the event name
        /// plus Event. An event with no field found, or a null delegate, is skipped and the others
        /// are still processed.
        /// </summary>
        public static void RemoveEventHandlers(this object @object)
        {
            if (@object == null)
            {
                return;
            }

            var type = @object.GetType();
            var events = type.GetEvents().ToList();

            if (events == null)
            {
                return;
            }

            foreach (var trigger in events)
            {
                var needReflect = false;
                var eventName = trigger.Name;
                
                var current = type;
                FieldInfo field = null;
                while (current != null)
                {
                    field = current.GetField(eventName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                    if (field != null &&
                        (field.FieldType == typeof(MulticastDelegate) || field.FieldType.IsSubclassOf(typeof(MulticastDelegate))))
                    {
                        break;
                    }
                    
                    field = current.GetField("EVENT_" + eventName.ToUpper(), BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                    if (field != null)
                    {
                        needReflect = true;
                        break;
                    }

                    field = current.GetField(eventName + "Event", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                    if (field != null)
                    {
                        needReflect = true;
                        break;
                    }
                    
                    current = current.BaseType;
                }

                if (field == null)
                {
                    continue;
                }

                if (needReflect)
                {
                    RemoveEventHandlers<EventHandlerList>(@object, field);
                }
                else
                {
                    if (field.GetValue(@object) is not Delegate eventDelegate)
                    {
                        continue;
                    }
                    
                    var subscribers = eventDelegate.GetInvocationList();
                    foreach (var subscriber in subscribers)
                    {
                        trigger.RemoveEventHandler(@object, subscriber);
                    }
                }
            }
        }
    }
}

namespace Renrozo.Desktop.Functions
{
    public class FileName
    {
        /// <summary>
        /// Runs of invalid characters collapse into one underscore, leading or trailing ones
        /// vanish, and trailing dots are trimmed. Where ':' and '?' are invalid, "a::b?.txt."
        /// becomes "a_b_.txt".
        /// </summary>
        public static string Sanitize(string e) =>
            string.Join("_", e.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).
                TrimEnd('.');
    }

    public class NullableLongConverter : JsonConverter<long?>
    {
        /// <summary>
        /// Numbers are read as Int64. Strings are parsed with NumberStyles.Any in the invariant
        /// culture, so "1,234" gives 1234. A blank string gives null, and any other string or token
        /// type throws.
        /// </summary>
        public override long? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Number)
            {
                return reader.GetInt64();
            }
            
            if (reader.TokenType == JsonTokenType.String)
            {
                var stringValue = reader.GetString();
                if (long.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var longValue))
                {
                    return longValue;
                }
                
                if (string.IsNullOrWhiteSpace(stringValue))
                {
                    return null;
                }
            }
            
            throw new JsonException($"Unexpected token type: {reader.TokenType}, expected Number or String");
        }

        /// <summary>
        /// Null is written as JSON null and any value as a number, so a value read from a string is
        /// written back as a number.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, long? value, JsonSerializerOptions options)
        {
            if (value.HasValue)
            {
                writer.WriteNumberValue(value.Value);
            }
            else
            {
                writer.WriteNullValue();
            }
        }
    }

    public class JsonRepair
    {
        private const int RegexTimeoutSeconds = 120;

        public static string Repair(string e)
        {
            if (string.IsNullOrEmpty(e))
            {
                return e;
            }
            
            if (e.Contains(@"\"))
            {
                e = e.Replace(@"\", "\\");
            }

            // Text before the first brace is dropped. Input without a brace makes Substring throw,
            // because IndexOf returns -1.
            e = e.Substring(e.IndexOf('{'));
            try
            {
                // The parse only tests validity: on success, the trimmed text is returned
                // unchanged.
                using var json = JsonDocument.Parse(e);
                return e;
            }
            catch
            {
                // Matches a colon, optional whitespace and a quoted value ending at the first
                // quote that is followed by a comma, brace or bracket. The lookahead keeps that
                // delimiter out of the match.
                foreach (var match in Regex.Matches(e, "\\:\\s*\"(.*?)\"(?=(\\s*[,}\\]]))",
                             RegexOptions.Compiled,
                             TimeSpan.FromSeconds(RegexTimeoutSeconds)).Where(match => match.Value.Contains('"')))
                {
                    // Example: the match : "say "hi" now" becomes : "say 'hi' now".
                    var matchCopy = (string) match.Value.Clone();
                    // Each pair of double quotes in the match, the outer ones included, becomes
                    // two apostrophes around the same text. Every occurrence of that quoted text
                    // is replaced at once.
                    while (matchCopy.Contains(@""""))
                    {
                        int firstQ;
                        if (matchCopy.IndexOf(@"""", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            firstQ = 0;
                        }
                        else
                        {
                            firstQ = matchCopy.IndexOf(@"""", StringComparison.InvariantCultureIgnoreCase);
                        }

                        try
                        {
                            // With an odd number of quotes the last quote has no partner, so
                            // Substring throws and the loop stops.
                            var lastQ = matchCopy.IndexOf(@"""", firstQ + 1, StringComparison.InvariantCultureIgnoreCase);
                            var subStr = matchCopy.Substring(firstQ, lastQ - firstQ + 1);
                            matchCopy = matchCopy.Replace(subStr, "\'" + subStr[1..^1] + "\'").Trim();
                        }
                        catch
                        {
                            break;
                        }
                    }

                    // Cutting at the first remaining quote removes every quote, so this runs at
                    // most once.
                    while (matchCopy.EndsWith(@""""))
                    {
                        matchCopy = matchCopy.Substring(0, matchCopy.IndexOf(@"""", StringComparison.InvariantCultureIgnoreCase));
                    }

                    // Turns the &#39; character reference into an apostrophe and a backslash-n
                    // sequence into a space.
                    while (matchCopy.Contains("&#39;"))
                    {
                        matchCopy = matchCopy.Replace("&#39;", "\'");
                    }
                    while (matchCopy.Contains("\\n"))
                    {
                        matchCopy = matchCopy.Replace("\\n", " ");
                    }
                    // The value's outer apostrophes become its quotes again.
                    int open = matchCopy.IndexOf('\'');
                    // A single apostrophe at the very end is not turned into quotes.
                    if (open >= 0 && open < matchCopy.Length - 1 && matchCopy.EndsWith('\''))
                    {
                        matchCopy = matchCopy[..open] + "\"" + matchCopy[(open + 1)..^1] + "\"";
                    }
                    // Every copy of the matched text is rewritten. The matches come from the text
                    // as it was before rewriting, so text that was already changed is no longer
                    // found, and the result is not parsed again.
                    e = e.Replace(match.Value, matchCopy);
                }

                return e;
            }
        }
    }
}
