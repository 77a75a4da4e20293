using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Renrozo.Common.Logging;

namespace Renrozo.Core.Media.Spotify;

public static partial class Spotify
{
}
