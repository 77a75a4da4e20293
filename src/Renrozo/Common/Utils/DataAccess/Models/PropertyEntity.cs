/*
 * Stored string key-value pair, keyed by Id by naming convention.
 */
namespace Renrozo.Common.Utils.DataAccess.Models;

public class PropertyEntity
{
    public int Id { get; set; }
    public string? Key { get; set; }
    public string? Value { get; set; }
}
