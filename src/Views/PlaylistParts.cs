// What Views/Playlist.axaml.cs (the sending page's playlist view, a twin of SendView) names: its view
// model (the sending page SendViewModel), its rows (the programmes, BorderoIdItem = ProgramView), the
// sending page's controller with the calls it makes, the navigation back to the hub.
global using PlaylistViewModel = Pages.SendViewModel;
global using BorderoIdItem = Renrozo.Models.ProgramView;
global using Constants = Renrozo.Constants;
using Avalonia.Controls;
using Avalonia.Input;
using ReactiveUI;


namespace Navigation
{
    /// <summary>The pages a view goes back to: 뚬 is the hub.</summary>
    public enum BackTarget { 뚬 }
}

namespace Renrozo.Models
{
    public partial class ProgramView
    {
        /// <summary>The programme's name and its type.</summary>
        public string NameAndType() => Venue;

        public string GetKind() => Kind;
    }
}

namespace Pages
{
    public partial class SendViewModel
    {
        /// <summary>The bordero being sent.</summary>
        public long Id => global::Views.ControllerBase.CurrentBordero?.Id ?? 0;
    }

    public partial class UploadPlaylistController
    {
        private EventHandler? contentLoaded;
        private Task? export;

        /// <summary>Follows the programmes being loaded.</summary>
        public void FollowProgrammesLoaded(EventHandler handler) => contentLoaded += handler;

        public void UnfollowProgrammesLoaded(EventHandler handler) => contentLoaded -= handler;

        /// <summary>The page lets the controller go: no more notices.</summary>
        public void Release()
        {
            contentLoaded = null;
            uploadFinished = null;
        }

        /// <summary>The name the bordero goes to the portal under.</summary>
        public string UploadName() => GeraNomeDoBordero();

        public Task<string> GetUploadNameAsync() => Task.FromResult(UploadName());

        public BorderoSession? GetSessionBordero() => CurrentBordero;

        public void Select(global::Views.PlaylistSelection selection) => SelectedName = selection.Name;

        public string? SelectedName { get; private set; }

        /// <summary>The bordero goes to the portal as a setlist, assigned to the programme when one is named.</summary>
        public async Task UploadSetlistAsync(string name, string previousName, string borderoType, string? programId)
        {
            var (done, setlist) = await UploadFilesPersonal(name);
            if (done && programId != null)
                await siaeClient.AssignActPerformance(setlist.ToString(), programId);
        }

        /// <summary>The export of the bordero's playlist CSV starts; 뙇() waits for it.</summary>
        public void StartExport(BorderoSession? bordero, string path) => export = ExportAsync(Path.GetDirectoryName(path)!);

        public Task WaitForExportAsync() => export ?? Task.CompletedTask;

        private void OnContentLoaded() => contentLoaded?.Invoke(this, EventArgs.Empty);
    }
}

namespace Views
{
    /// <summary>The bordero chosen for an upload: its name and the page's id.</summary>
    public record PlaylistSelection(string Name, long DashboardId);

    public record PageRoute(Navigation.BackTarget Page, long DashboardId);

    public static class ViewNavigation
    {
        /// <summary>Back to the hub from the page the view shows, while it is the one shown.</summary>
        public static void GoBackToHub(Control view, PageRoute route)
        {
            if (view.DataContext is PageViewModel page && page.HostScreen.Router.GetCurrentViewModel() == page && route.Page == Navigation.BackTarget.뚬)
                page.HostScreen.Router.NavigateAndReset.Execute(new global::Pages.HubViewModel(page.HostScreen)).Subscribe();
        }
    }

    public static class PlaylistUploadManager
    {
        /// <summary>The export's file name: an opaque token, like a.xt's.</summary>
        public static string 똴똳() => Renrozo.StringTable.Token(nameof(똴똳));
    }

    /// <summary>A press outside the programmes' rows clears the choice, while it is on.</summary>
    public class PointerSelection(DataGrid grid)
    {
        private void Clear(object? sender, PointerPressedEventArgs e)
        {
            if (!e.Handled && ReferenceEquals(sender, e.Source))
                grid.SelectedItem = null;
        }

        public void Attach() => (grid.Parent as Control)?.AddHandler(InputElement.PointerPressedEvent, Clear);

        public void Detach() => (grid.Parent as Control)?.RemoveHandler(InputElement.PointerPressedEvent, Clear);
    }

    public partial class PageMessageWindow
    {
        public void Dismiss() => Close();
    }

    public partial class Playlist
    {
        private readonly DataGrid ListaPM = new() { AutoGenerateColumns = true };
        private readonly TextBlock PlaylistHeader = new() { FontSize = 20 };
        private readonly PointerSelection _pointerControllerPMSelector, _pointerControllerDynamicFeatures;
        private global::Pages.UploadPlaylistController? _uploadPlaylistController;
        private PageMessageWindow? _confirmDialog;
        private readonly global::Pages.NewBorderoController? _controllerPlayer = null;
        private IDisposable _sizeChangedDisposable = System.Reactive.Disposables.Disposable.Empty;
        private int _nameCounter;

        public Playlist()
        {
            Content = new StackPanel { Children = { PlaylistHeader, ListaPM } };
            _pointerControllerPMSelector = _pointerControllerDynamicFeatures = new PointerSelection(ListaPM);
            ListaPM.SelectionChanged += OnSelectionChanged;
        }

        private global::Pages.SendViewModel _dataContext => ViewModel!;

        private async Task LoadAllBorderoIdItems()
        {
            await _uploadPlaylistController!.LoadProgramsAsync();
            ListaPM.ItemsSource = Models.OpenProgrammes.Items();
        }

        private Task HandleAppModeChanged(global::Models.AcquisitionMode mode)
        {
            IsEnabled = mode != global::Models.AcquisitionMode.뙃;
            return Task.CompletedTask;
        }

        private Task BringSiaeNameAndVisibility() => BringPMNameAndVisibility(Constants.SiaePlaylistName, true);

        private Task BringPMNameAndVisibility() => BringPMNameAndVisibility(_uploadPlaylistController?.UploadName(), true);

        /// <summary>A programme's name, shown unless its type can't take a bordero.</summary>
        private Task BringPMNameAndVisibility(string? name, string? type) => BringPMNameAndVisibility(name, type != Calmevo.GetSemCartãoType() && type != Calmevo.GetSelecaoDuploType());

        private Task BringPMNameAndVisibility(string? name, bool visible)
        {
            PlaylistHeader.Text = name;
            PlaylistHeader.IsVisible = visible && !string.IsNullOrEmpty(name);
            return Task.CompletedTask;
        }

        private void ApplyBackgroundColor() => Background = null;

        private async Task SendCurrentPlaylist(string name) => await _uploadPlaylistController!.UploadPlaylistOnlyAsync(name, true);

        private async Task SaveCurrentPlaylist()
        {
            if (_uploadPlaylistController != null)
                await SendCurrentPlaylist(_uploadPlaylistController.UploadName());
        }

        private void UpdatePlaylistDeliveryState(bool delivered, string pmId) =>
            PlaylistHeader.Text = delivered ? Renrozo.Resources.Resources.SentToBind : Renrozo.Resources.Resources.PlaylistUploadError;
    }
}
