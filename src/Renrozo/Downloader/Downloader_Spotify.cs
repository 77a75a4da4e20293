using Renrozo.Core.Media.Spotify;

namespace Renrozo.Downloader;

public partial class Downloader
{
}
