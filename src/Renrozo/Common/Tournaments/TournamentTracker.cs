using System.Text.Json;
using System.Text.Json.Serialization;
using MethodTimer;
using FileSystem = Renrozo.Core.FileSystem;

namespace Renrozo.Common.Tournaments;

public partial class TournamentTracker
{
}
