/*
 * Code-behind for the tournament view; its button opens the tournament's containing folder in the
 * file browser and reports any failure through the exception dialog queue.
 */
using System;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FileSystem = Renrozo.Core.FileSystem;

namespace Renrozo.TournamentView;

public partial class TournamentView : UserControl
{
    private void OpenTournamentFolderBtn_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            FileSystem.ToFileBrowser(Path.GetDirectoryName(_tournament.Path));
        }
        catch (Exception c_e)
        {
            // The tournament path is queued with the exception as context.
            ReportExceptionDialog.Instance.Enqueue(_tournament.Path, c_e);
        }
    }
}
