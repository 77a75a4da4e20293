using System.Text.Json.Serialization;
using Common;
using MethodTimer;
using FileSystem = Renrozo.Core.FileSystem;

namespace Renrozo.Common.Tournaments;

public partial class PlaylistTracker
{
}
