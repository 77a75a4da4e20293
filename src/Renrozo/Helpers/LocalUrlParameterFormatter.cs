using System.Globalization;
using System.Reflection;
using Refit;

namespace Renrozo.Helpers;

/// <summary>
/// Writes query and route values the way the SIAE portal reads them: invariant culture and
/// lower-case booleans.
/// </summary>
public class LocalUrlParameterFormatter : DefaultUrlParameterFormatter
{
    public override string? Format(object? value, ICustomAttributeProvider attributeProvider, Type type) => value switch
    {
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => base.Format(value, attributeProvider, type),
    };
}
