using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Renrozo;
using Renrozo.Common.Utils.DataAccess;
using Renrozo.Models;
using Renrozo.Utils;

namespace Renrozo.Services
{
    /// <summary>The outcomes of uploading a bordero as a playlist only.</summary>
    public static class Stringhe
    {
        public const string playlist_ok = "playlist_ok";
        public const string playlist_esiste = "playlist_esiste";
        public const string playlist_errore = "playlist_errore";
    }
}

namespace Pages
{
    /// <summary>The bordero being compiled and the music programme chosen for it.</summary>
    public record BorderoSelection(string CurrentBorderoName, string CurrentPmId);

    /// <summary>
    /// The sending page's controller: signs in to the SIAE portal with the credentials of the
    /// settings, lists the music programmes still to fill in, creates the bordero's setlist, assigns
    /// it to the chosen programme or uploads it alone, exports it, and marks the bordero uploaded.
    /// </summary>
    public partial class UploadPlaylistController : Views.ControllerBase
    {
        /// <summary>The portal refused the credentials, or could not be reached.</summary>
        public event EventHandler? LoginProblem;

        public ProgramView? SelectedProgram { get; set; }

        public BorderoSession? GetBorderoCorrente() => CurrentBordero;

        public string GeraNomeDoBordero() =>
            string.IsNullOrWhiteSpace(CurrentBordero?.Name) ? BorderoSession.GenerateName(CurrentBordero?.Date ?? DateTime.Now) : CurrentBordero.Name;

        public List<global::Models.TrackInfo> GetCanzoneNelBordero() => CurrentBordero?.Songs ?? new();

        public Task PulisceBorderoSelezionato()
        {
            CurrentBordero = null;
            return Task.CompletedTask;
        }

        public Task NessunBorderoSelezionato()
        {
            SelectedProgram = null;
            return Task.CompletedTask;
        }

        /// <summary>The type of the chosen programme.</summary>
        public Task<string> GetBorderoName() => Task.FromResult(SelectedProgram?.Kind ?? string.Empty);

        public Task<BorderoSelection?> GetCurrentBordero() =>
            Task.FromResult(CurrentBordero == null || SelectedProgram == null ? null : new BorderoSelection(GeraNomeDoBordero(), SelectedProgram.Id));

        public void ShowProgressBar(global::Views.ReviewNotice notice) => BeginWork(notice);

        public void HideProgressBar() => EndWork();

        /// <summary>Renames the bordero, in the database too.</summary>
        public async Task<bool> ImpostaNomeBordero(string name)
        {
            if (CurrentBordero is not { } bordero || string.IsNullOrWhiteSpace(name))
                return false;
            bordero.Name = name.Trim();
            await ChangeBorderoAsync(entity => entity.Name = bordero.Name);
            return true;
        }

        /// <summary>Signs in to the portal; the user's name, or empty when it refuses (LoginProblem).</summary>
        public async Task<string> GetDestinationPathAsync()
        {
            if (await PortalUserAsync() is not { } user)
            {
                LoginProblem?.Invoke(this, EventArgs.Empty);
                return string.Empty;
            }
            settings.KeepSiaeUserName(user);
            return user;
        }

        /// <summary>The portal's user signed in with the settings' credentials, or null when refused.</summary>
        private static async Task<string?> PortalUserAsync() =>
            await siaeClient.GetLoggedUser(settings.SiaeEmail(), settings.SiaePassword()) is var user && user is AppConstants.ConnectionError or AppConstants.NoLoggedUser ? null : user;

        /// <summary>Lists the programmes still to fill in; false when the portal refuses the sign-in.</summary>
        public async Task<bool> LoadProgramsAsync()
        {
            var programs = global::Models.OpenProgrammes.Items();
            programs.Clear();
            if (string.IsNullOrEmpty(await GetDestinationPathAsync()))
                return false;
            await foreach (var program in siaeClient.GetMusicPrograms())
                programs.Add(new ProgramView(program));
            OnContentLoaded();
            return true;
        }

        /// <summary>Creates the bordero's setlist with its songs: whether all went, and its id.</summary>
        public async Task<(bool, long)> UploadFilesPersonal(string name)
        {
            var result = await siaeClient.SaveCanzoniBrani(name, GetCanzoneNelBordero());
            if (result.Item1)
                await MarkUploadedAsync(name);
            return result;
        }

        /// <summary>Assigns the setlist to the chosen programme.</summary>
        public async Task<bool> AssignAsync(long setlistId) =>
            SelectedProgram != null && await siaeClient.AssignActPerformance(setlistId.ToString(), SelectedProgram.Id);

        /// <summary>
        /// Uploads the bordero as a playlist only: a new one under the name, or its songs added to
        /// the existing one of that name.
        /// </summary>
        public async Task<string> UploadPlaylistOnlyAsync(string name, bool createPlaylist)
        {
            if (string.IsNullOrEmpty(await GetDestinationPathAsync()))
                return Renrozo.Services.Stringhe.playlist_errore;
            var existing = await siaeClient.GetPlaylistIdByName(name);
            var exists = long.TryParse(existing, out _);
            if (createPlaylist && exists)
                return Renrozo.Services.Stringhe.playlist_esiste;
            bool done;
            if (createPlaylist)
                done = (await siaeClient.SaveCanzoniBrani(name, GetCanzoneNelBordero())).Item1;
            else
                done = exists && await siaeClient.AddSongs(GetCanzoneNelBordero(), existing) == AppConstants.OperationSucceeded;
            if (!done)
                return Renrozo.Services.Stringhe.playlist_errore;
            await MarkUploadedAsync(name);
            return Renrozo.Services.Stringhe.playlist_ok;
        }

        /// <summary>Writes the bordero's playlist CSV in the folder.</summary>
        public async Task<string?> ExportAsync(string folder) =>
            CurrentBordero is { } bordero && await RenrozoDesktop.Models.Bordero.LoadAsync(bordero.Id) is { } saved
                ? await MyBorderosUserControl.ExportAsync(saved, folder)
                : null;

        public async Task DeleteBorderoAsync()
        {
            if (CurrentBordero is { Id: > 0 } bordero)
                await RpcHelper.WithContextAsync(context => context.Borderos.Where(b => b.Id == bordero.Id).ExecuteDeleteAsync());
        }

        /// <summary>Deletes the portal's setlist of an uploaded bordero, found by its name.</summary>
        public static async Task<bool> DeleteSetlistAsync(string name)
        {
            if (await PortalUserAsync() is null)
                return false;
            var id = await siaeClient.GetPlaylistIdByName(name);
            return long.TryParse(id, out _) && await siaeClient.DeleteShow(id);
        }

        /// <summary>The bordero is kept as uploaded, under the name its setlist has on the portal.</summary>
        private async Task MarkUploadedAsync(string name)
        {
            if (CurrentBordero is not { } bordero)
                return;
            bordero.IsUploaded = true;
            bordero.Name = name;
            await ChangeBorderoAsync(entity =>
            {
                entity.IsUploaded = true;
                entity.Name = name;
            });
            uploadFinished?.Invoke(this, EventArgs.Empty);
        }

        private EventHandler? uploadFinished;

        /// <summary>Follows the end of an upload: the bordero marked uploaded.</summary>
        public void FollowUploads(EventHandler handler) => uploadFinished += handler;

        public void UnfollowUploads(EventHandler handler) => uploadFinished -= handler;

        private Task ChangeBorderoAsync(Action<Renrozo.Common.Utils.DataAccess.Models.BorderoEntity> change) =>
            RpcHelper.WithContextAsync(async context =>
            {
                if (await context.Borderos.FirstOrDefaultAsync(b => b.Id == CurrentBordero!.Id) is not { } entity)
                    return 0;
                change(entity);
                entity.LastModified = DateTime.Now;
                return await context.SaveChangesAsync();
            });
    }
}
