// Types that files of the program name and that hold nothing the program uses: the files build
// with them, and no job runs through them.

namespace Renrozo.Common.Models.RenrozoApi
{
    /// <summary>The state of an account's token, as an account status reports it.</summary>
    public enum TokenStatus
    {
    }
}

namespace Renrozo.Common.Models.Db
{
    /// <summary>The state of an account's licence, as an account status reports it.</summary>
    public enum LicenseStatus
    {
    }
}

namespace Renrozo.Common.Models.EntityModels
{
    /// <summary>The category a lobby's song is inserted under.</summary>
    public class LobbyCategoryModel
    {
    }
}

namespace Renrozo.Services
{
    /// <summary>A critical error of the API service.</summary>
    public class ApiErrorInfo : EventArgs
    {
    }

    /// <summary>The progress of a download from a device.</summary>
    public class TapDownloadProgress : EventArgs
    {
    }
}

namespace Renrozo.Desktop
{
    /// <summary>A view model that ViewModelHolder shares.</summary>
    public class DualityViewModel
    {
    }
}

namespace Renrozo.Common.Models
{
    /// <summary>Which levels a generated playlist keeps.</summary>
    public enum LevelFilterStatus
    {
    }

    /// <summary>The level of a generated playlist.</summary>
    public enum PlaylistLevel
    {
    }
}

namespace Renrozo.Admin.TournamentReader
{
    /// <summary>How a tournament's levels are rated.</summary>
    public enum LevelRatingType
    {
    }
}

namespace Renrozo.Services
{
    /// <summary>Generates a tournament's playlists.</summary>
    public class PlaylistGenerationService
    {
    }
}

namespace Renrozo.Core.Media.Spicetify
{
    /// <summary>The Spicetify client a generated playlist would go to.</summary>
    public static class Spicetify
    {
    }
}
