using Splat;
using LevelFilterStatus = Renrozo.Common.Models.LevelFilterStatus;
using LevelRatingType = Renrozo.Admin.TournamentReader.LevelRatingType;
using PlaylistGenerationService = Renrozo.Services.PlaylistGenerationService;
using PlaylistLevel = Renrozo.Common.Models.PlaylistLevel;
using Spicetify = Renrozo.Core.Media.Spicetify.Spicetify;

namespace Renrozo.AddTournament;

public partial class GeneratePlaylistViewModel
{
}
