/*
 * Code-behind for a playlist view control; its file-browser button handler returns immediately
 * when no playlist is loaded.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Renrozo.Admin.TournamentReader;
using Reader = Renrozo.Admin.TournamentReader.Reader;

namespace Renrozo.TournamentView;

public partial class PlaylistView : UserControl
{
    private void OpenInFileBrowserBtn_Click(object sender, RoutedEventArgs e)
    {
        if (_playlist is null) 
            return;
    }
}
