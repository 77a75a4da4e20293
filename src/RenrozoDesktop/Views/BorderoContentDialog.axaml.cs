/*
 * Shows one bordero's songs in a window and turns its buttons into events that hand the bordero or
 * its songs to whoever subscribed. The constructor picks button labels, visibility and click
 * handlers from the action and the source string. When the window opens, songs are added one at a
 * time on the UI thread. After each one, loading waits until the grid's layout-update handler
 * releases a semaphore, then pauses 30 ms. Editing the name either renames the bordero directly or
 * first asks for a new date; a second semaphore is held meanwhile, and closing waits for it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using RenrozoDesktop.Models;
using Renrozo.Resources;
using RenrozoDesktop.MyClasses;
using System.Threading.Tasks;
using MyClasses;
using Avalonia.Controls.Templates;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using Song = Models.TrackInfo;
using SongInsertionTypeEnum = Renrozo.SongInsertType;


namespace RenrozoDesktop.Views;

using Common = RenrozoDesktop.MyClasses.Common;

public partial class BorderoContentDialog : Window
{
	public System.EventHandler? PrimaryButtonClickEvent;
	public System.EventHandler? SecondaryButtonClickEvent;
	public System.EventHandler? CloseButtonClickEvent;
	private Bordero? _borderoItem;
	public System.EventHandler<Bordero>? DeletePlaylistRequested;
	public System.EventHandler<Bordero>? DeletePlaylistOnSiaeRequested;
    public System.EventHandler<Bordero>? RecoverPlaylistRequested;
    public System.EventHandler<Bordero>? CopyPlaylistRequested;
	public System.EventHandler<List<Song>>? ExportSongsRequested;
	public System.EventHandler<Bordero>? ExportPlaylistRequested;
	public System.EventHandler? GoBackRequested;
	/// <summary>
	/// Set only for the export-songs and view-on-device actions; CloseWindow then also raises
	/// GoBackRequested.
	/// </summary>
	private bool _isGoBackEventEnabled = false;
	public ObservableRangeCollection<Song> SongsCollection { get; set; } = new ObservableRangeCollection<Song>();
	/// <summary>
	/// Starts at count 0. LoadListaCanzoniAsync replaces it for every song, and
	/// ListaCanzoni_LayoutUpdated releases it so the loading loop can move on.
	/// </summary>
	private SemaphoreSlim? _initialLoadingSemaphore = new SemaphoreSlim(0);
	private CancellationTokenSource _cancellationToken = new CancellationTokenSource();
	private string? _borderoSource = string.Empty;
	/// <summary>
	/// Created with count 1 in OnInitialized. It is held while the new-date dialog is open, and
	/// OnWindowClosed treats a count below 1 as a save still running.
	/// </summary>
	private SemaphoreSlim? _renameBorderoSemaphore = null;
	ContentDialogController _myBorderoContentDialogController = new ContentDialogController();

	public BorderoContentDialog()
    {
    }
    public BorderoContentDialog(Bordero borderoItem, string sourceToCheck, ContentDialogAction action)
	{
		InitializeComponent();
		
		_myBorderoContentDialogController = new ContentDialogController();

		this._borderoItem = borderoItem;			
		
		_borderoSource = sourceToCheck;
		
		// For copies, the source decides the buttons. A normal playlist gets a Delete that asks
		// for SIAE deletion and no secondary button. The archive gets plain delete and copy. Any
		// other source gets resume as primary and copy as secondary.
		if(action == ContentDialogAction.CreateACopy)
		{
			if(string.Equals(sourceToCheck, Common.CreateANormalPlaylist))
			{
				PrimaryButton.Content = Renrozo.Resources.Resources.CreateACopy;
				PrimaryButton.Click += CopyPlaylist;
				DeleteButton.Click += DeleteOnSiae;
				SecondaryButton.IsVisible = false;	
			}
			else if(string.Equals(sourceToCheck, Common.ViewArchive))
			{
				DeleteButton.Click += DeletePlaylist;
				PrimaryButton.Content = Renrozo.Resources.Resources.CreateACopy;
				PrimaryButton.Click += CopyPlaylist;
				SecondaryButton.IsVisible = false;	
			}
			else
			{
				DeleteButton.Click += DeletePlaylist;
				PrimaryButton.Content = Renrozo.Resources.Resources.ResumeBordero;
				PrimaryButton.Click += RecoverPlaylist;	
				SecondaryButton.Content = Renrozo.Resources.Resources.CreateACopy;
				SecondaryButton.Click += CopyPlaylist;
			}

		}
		else if(action == ContentDialogAction.ExportSongsFromBordero)
		{
			// Export mode hides delete and export and enables multi-row selection, so
			// ImportSelectedSongs can read several rows.
			DeleteButton.IsVisible = false;
			ExportButton.IsVisible = false;
			ListaCanzoni.SelectionMode = DataGridSelectionMode.Extended;
			ListaCanzoni.Classes.Clear();
			ListaCanzoni.Classes.Add("selectedCellsManager");	
		
			PrimaryButton.Content = Renrozo.Resources.Resources.ImportAll;
			PrimaryButton.Click += ImportAllSongs;
			
			SecondaryButton.Content = Renrozo.Resources.Resources.ImportSelected;
			SecondaryButton.Click += ImportSelectedSongs;
			SecondaryButton.IsVisible = true;

			CloseButton.Content = Renrozo.Resources.Resources.Back;					
			NomeBorderoText.IsEnabled = false;
			_isGoBackEventEnabled = true;
		}
		else if(action == ContentDialogAction.ViewBorderoOnDevice)
		{
			DeleteButton.IsVisible = false;

			PrimaryButton.Content = Renrozo.Resources.Resources.Import;
			PrimaryButton.Click += CopyPlaylist;
			SecondaryButton.IsVisible = false;	
			CloseButton.Content = Renrozo.Resources.Resources.Back;
			NomeBorderoText.IsEnabled = false;
			_isGoBackEventEnabled = true;
		}
	}
 	protected override void OnInitialized()
    {
        base.OnInitialized();
        _renameBorderoSemaphore = new SemaphoreSlim(1);
		// Sized 150 smaller than the main window in each direction; a main window 900 high gives
		// 750.
		Height = GlobalData.MainWindow.Height - 150;
		Width = GlobalData.MainWindow.Width - 150;
    }
	async void OnWindowOpened(object? sender, EventArgs e)
	{
		// On macOS the count label is moved 2 pixels down.
		if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			await Dispatcher.UIThread.InvokeAsync(AdjustItemsCountTextMargin);

		SongsCollection.CollectionChanged += SongsCollection_CollectionChanged;
		// StartLoadingSongs only posts LoadListaCanzoniAsync to the UI thread without awaiting it.
		// So this await ends once the load is queued, not when the songs are in.
		await Task.Run(StartLoadingSongs, _cancellationToken.Token);
		NomeBorderoText.MaxWidth = ListaCanzoni.Bounds.Width - 32;
	}
	void ListaCanzoni_LayoutUpdated(object? sender, EventArgs e)
	{
		_initialLoadingSemaphore?.Release();
	}
	private async void SongsCollection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) 
	{
		// The count is read on the raising thread. The label is then updated on the UI thread, and
		// more than 500 songs (e.g. 501) switches its style class to "isCritic".
		int count = (sender as ObservableRangeCollection<Song>)!.Count;
		await Dispatcher.UIThread.InvokeAsync(() =>
		{
			ItemsCountText.Text = Renrozo.Resources.Resources.Songs + ": " + count.ToString();
			ItemsCountText.Classes.Clear();
			if(count > 500)
			{
				ItemsCountText.Classes.Add("isCritic");
			}
			else
			{
				ItemsCountText.Classes.Add("dateTimeDialog");
			}
			
		});				
	}
	private void AdjustItemsCountTextMargin()
	{
		ItemsCountText.Margin = ItemsCountText.Margin + new Thickness(0, 2, 0, 0);
	}
	private void StartLoadingSongs()
	{
		Dispatcher.UIThread.InvokeAsync(LoadListaCanzoniAsync);
	}
	private async Task LoadListaCanzoniAsync()
	{
		try
		{
			NomeBorderoText.Text = _borderoItem?.PlaylistName;

			var listaCanzoni = _borderoItem?.Songs;
			// Each song gets a fresh zero-count semaphore and is added to the collection. The loop
			// then blocks until a layout pass releases it, so rows appear gradually. An error
			// while adding one song is swallowed and loading continues; any other exception
			// silently ends the loop.
			foreach (var item in listaCanzoni)
			{
                if(_initialLoadingSemaphore != null)
                {
                    _initialLoadingSemaphore.Dispose();
                    _initialLoadingSemaphore = null;
                }

                _initialLoadingSemaphore = new SemaphoreSlim(0);
				try
				{
					this.SongsCollection.Add(new Song(item.TrackTitle, item.TrackArtist, item.TrackCompositor));
				}
				catch{}	
				await _initialLoadingSemaphore.WaitAsync();
				await Task.Delay(30);
			}
		}			
		catch{}
	}
	private async void NomeBorderoText_LostFocus(object? sender, RoutedEventArgs e)
    {
		// Resets the caret to the start before handling the new name.
		await Dispatcher.UIThread.InvokeAsync<int>(ControlCursorOnName);

		if(!string.IsNullOrEmpty(_borderoSource) && _borderoSource.Equals(Common.CreateANormalPlaylist))
		{
			// Taken here and released by AssignNewDateAsync on each path that returns normally.
			await _renameBorderoSemaphore.WaitAsync();
			await AssignNewDateAsync(NomeBorderoText.Text);
		}
		else
		{
			await RenameBorderoAsync(NomeBorderoText.Text);
		}
    }
	/// <summary>
	/// An empty name puts the current name back. Otherwise it calls RenameBordero with true and, on
	/// success, shows the bordero's resulting name.
	/// </summary>
	private async Task RenameBorderoAsync(string borderoName)
	{
		await Dispatcher.UIThread.InvokeAsync(async () =>
		{
			if(string.IsNullOrEmpty(borderoName))
			{
				NomeBorderoText.Text = _borderoItem.PlaylistName;
				return;
			}

			if(await _borderoItem.RenameBordero(borderoName, true))
			{
				NomeBorderoText.Text = _borderoItem.PlaylistName;
			}
		});
	}
	private async Task<bool> AssignNewDateAsync(string playlistName)
	{
		// An empty name, or one equal to the current name ignoring case, restores the field,
		// releases the semaphore and returns false without asking for a date.
		if(string.IsNullOrEmpty(playlistName) || string.Equals(playlistName, _borderoItem.PlaylistName, StringComparison.InvariantCultureIgnoreCase))
		{
			await Dispatcher.UIThread.InvokeAsync(() => NomeBorderoText.Text = _borderoItem.PlaylistName);
			_renameBorderoSemaphore?.Release();
			return false;
		}

		// Asks for a new date, passing the current date and the proposed name. Only a true result
		// leads to RenameBordero with false; a refusal restores the old name.
		bool result = await _myBorderoContentDialogController.ShowAssignNewDateDialog(_borderoItem.PlaylistDate, playlistName);

		await Dispatcher.UIThread.InvokeAsync(async () =>
		{
			if(result)
			{
				if(await _borderoItem.RenameBordero(playlistName, false))
				{
					NomeBorderoText.Text = playlistName;
				}
			}
			else
			{
				NomeBorderoText.Text = _borderoItem.PlaylistName;
			}
		});

		_renameBorderoSemaphore.Release();
		return result;
	}
	private int ControlCursorOnName()
	{
		// The assignment yields 0, which gives InvokeAsync<int> its result.
		return NomeBorderoText.CaretIndex = 0;
	}
	private void DeletePlaylist(object? sender, EventArgs e)
	{
		DeletePlaylistRequested?.Invoke(sender, _borderoItem);
		this.Close();
	}
	private void DeleteOnSiae(object? sender, EventArgs e)
	{
		DeletePlaylistOnSiaeRequested?.Invoke(sender, _borderoItem);
		this.Close();
	}
	private void RecoverPlaylist(object? sender, EventArgs e)
	{
		// Unlike the other handlers, this one raises its event with a null sender.
		RecoverPlaylistRequested?.Invoke(null, _borderoItem);
		this.Close();
	}
	private void CopyPlaylist(object? sender, EventArgs e)
	{
		CopyPlaylistRequested?.Invoke(this, _borderoItem);
		this.Close();
	}
	void CloseWindow(object? sender, RoutedEventArgs e)
	{
		if(_isGoBackEventEnabled)
		{
			GoBackRequested?.Invoke(this, e);
		}
		// Subscribers to GoBackRequested are notified before the generic close event fires and the
		// window closes.
		CloseButtonClickEvent?.Invoke(sender, e);
		this.Close();
	}
	private void ExportPlaylist(object? sender, RoutedEventArgs e)
	{
		// The only button handler here that leaves the window open.
		ExportPlaylistRequested?.Invoke(sender, _borderoItem);
	} 
	private void ImportAllSongs(object? sender, EventArgs e)
	{
		ExportSongsRequested?.Invoke(this, _borderoItem?.Songs);
		this.Close();
	}
	private void ImportSelectedSongs(object? sender, RoutedEventArgs e)
	{	
		List<Song> importedSongs = new List<Song>();
		// Items that are not Song are skipped. Each kept song is marked Anziche before being
		// passed on, and an empty selection sends an empty list.
		foreach(var item in ListaCanzoni.SelectedItems)
		{
			if(item is Song casItem)
			{
				casItem.SongInsertType = SongInsertionTypeEnum.Anziche;
				importedSongs.Add(casItem);
			}				
		}
		ExportSongsRequested?.Invoke(this, importedSongs);
		this.Close();
	}
	async void OnWindowClosed(object? sender, EventArgs e)
    {     
		// Detaching the handlers and cancelling the token stop the collection and layout callbacks
		// from driving the loading loop further.
		SongsCollection.CollectionChanged -= SongsCollection_CollectionChanged;
		ListaCanzoni.LayoutUpdated -= ListaCanzoni_LayoutUpdated;
		_cancellationToken.Cancel();
		SongsCollection.Dispose();
		this.Dispose();
		_initialLoadingSemaphore?.Dispose();
		_cancellationToken?.Dispose();

		try 
        { 
			// Clearing runs on the UI thread inside a try, so a failure here still lets cleanup
			// continue.
			await Dispatcher.UIThread.InvokeAsync(SongsCollection.Clear);
			SongsCollection = null;
		}
		catch{}

        DeletePlaylistRequested = null;
        DeletePlaylistOnSiaeRequested = null;
        RecoverPlaylistRequested = null;
        CopyPlaylistRequested = null;
        ExportSongsRequested = null;

		// A count below 1 means a date-assign rename still holds the semaphore. The code then
		// calls HideWaitingDialog with a saving-in-progress dialog and waits up to 10 seconds for
		// the release. After that it pauses 100 ms and hides the main content dialog.
		if(_renameBorderoSemaphore != null && _renameBorderoSemaphore.CurrentCount < 1)
		{
			_myBorderoContentDialogController?.HideWaitingDialog(new WaitingDialog(Renrozo.Resources.Resources.SavingDataInProgress, false));

			await _renameBorderoSemaphore.WaitAsync(10000);
            await Task.Delay(100);
            _myBorderoContentDialogController?.HideMainContentDialog();
        }

        // References are dropped only after any pending rename has had its chance to finish.
        _borderoItem = null;
		_myBorderoContentDialogController = null;
		_renameBorderoSemaphore?.Dispose();
		_renameBorderoSemaphore = null;
	}

}
