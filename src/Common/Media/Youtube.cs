using System.Net.Http;
using System.Text.Json;

namespace Common.Media;

public static partial class Youtube
{
}
