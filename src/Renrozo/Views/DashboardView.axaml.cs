/*
 * Builds a dashboard control in code: a uniformly scaled, centered layout with headline text and a
 * vertical column of action buttons, each drawn over an ellipse of the same size. A background
 * task blinks the recognition indicator by flipping its opacity every 400 ms through the UI
 * dispatcher. The button handlers open file or folder pickers through the top level's storage
 * provider, navigate with the view model's router, create an empty bordero, or toggle continuous
 * recognition after checking the stored email and password.
 */
using System.Reactive;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ReactiveUI.Avalonia;
using Com.Dalralor.Extensions;
using Renrozo.Core.Objects;
using Renrozo.Core.Services;
using Renrozo.Core.ViewModels;
using Renrozo.Extensions;
using Renrozo.Resources;
using Renrozo.Runtime.Exceptions;
using ReactiveUI;

namespace Renrozo.Views;

public partial class DashboardView: ReactiveUserControl<DashboardViewModel>
{
	private TextBlock IsContinouslyRecognizedIndicator = null!;

	public DashboardView()
	{
		InitializeComponent();
		// The task loops forever off the UI thread, so each opacity change is posted to the
		// dispatcher. Opacity alternates 1, 0, 1, so one full blink takes 800 ms. The indicator
		// field is already assigned by InitializeComponent when this starts.
		new Task(async() =>
		{
			while (true)
			{
				Dispatcher.UIThread.Post(() =>
					IsContinouslyRecognizedIndicator.Opacity = (IsContinouslyRecognizedIndicator.Opacity == 0) ? 1 : 0);
				await Task.Delay(400);
			}
		}).Start();
	}

	/// <summary>
	/// The Viewbox scales the 415-high content grid uniformly to fit. The download entry starts
	/// disabled, and its whole container is hidden.
	/// </summary>
	private void InitializeComponent()
	{
		DragDrop.SetAllowDrop(this, true);
		ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Disabled);

		var rootGrid = new Grid
		{
			VerticalAlignment = VerticalAlignment.Stretch,
			HorizontalAlignment = HorizontalAlignment.Stretch,
		};
		Content = rootGrid;

		rootGrid.Children.Add(new Canvas
		{
			Background = new ImmutableSolidColorBrush(Color.FromUInt32(0x00FFFFFF)),
		});

		var viewbox = new Viewbox
		{
			Stretch = Stretch.Uniform,
			VerticalAlignment = VerticalAlignment.Center,
			HorizontalAlignment = HorizontalAlignment.Center,
		};
		rootGrid.Children.Add(viewbox);

		var contentGrid = new Grid
		{
			VerticalAlignment = VerticalAlignment.Center,
			HorizontalAlignment = HorizontalAlignment.Center,
			Height = 415,
		};
		viewbox.Child = contentGrid;

		var textGrid = new Grid
		{
			HorizontalAlignment = HorizontalAlignment.Left,
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(0, 0, 0, 250),
		};
		contentGrid.Children.Add(textGrid);

		textGrid.Children.Add(new TextBlock
		{
			Width = 300,
			Text = Renrozo.Resources.Resources.StartListening,
			TextWrapping = TextWrapping.NoWrap,
			VerticalAlignment = VerticalAlignment.Top,
			FontSize = 18,
			FontWeight = FontWeight.Bold,
			TextAlignment = TextAlignment.Center,
		});
		textGrid.Children.Add(new TextBlock
		{
			Opacity = 0,
			Text = Renrozo.Resources.Resources.DragOrChooseFile,
			TextWrapping = TextWrapping.NoWrap,
			VerticalAlignment = VerticalAlignment.Bottom,
			FontSize = 18,
			FontWeight = FontWeight.Bold,
			TextAlignment = TextAlignment.Center,
		});
		IsContinouslyRecognizedIndicator = new TextBlock
		{
			IsVisible = false,
			Text = Renrozo.Resources.Resources.RecognitionInProgress,
			TextWrapping = TextWrapping.NoWrap,
			VerticalAlignment = VerticalAlignment.Bottom,
			FontSize = 18,
			FontWeight = FontWeight.Bold,
			TextAlignment = TextAlignment.Center,
		};
		textGrid.Children.Add(IsContinouslyRecognizedIndicator);

		var buttonsPanel = new StackPanel
		{
			Orientation = Orientation.Vertical,
			Spacing = 12,
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(0, 60, 0, 0),
		};
		contentGrid.Children.Add(buttonsPanel);

		AddActionButton(buttonsPanel, 140, Renrozo.Resources.Resources.StartListening, IsContinouslyRecognizedButton_Click, out _);
		AddActionButton(buttonsPanel, 30, Renrozo.Resources.Resources.AddAudioFilesOrPlaylists, NewBorderosButton_Click, out _);
		AddActionButton(buttonsPanel, 30, Renrozo.Resources.Resources.CreateEmptyBordero, CreateBorderero_Click, out _);
		var downloadButton = AddActionButton(buttonsPanel, 30, Renrozo.Resources.Resources.DownloadRecognizedTracks, DownloadAllBorderos_Click, out var downloadContainer);
		downloadButton.IsEnabled = false;
		downloadContainer.IsVisible = false;
	}

	/// <summary>
	/// The container is returned through out so a caller can hide the whole entry, ellipse
	/// included, not just the button. The size applies to both the ellipse and the button, for
	/// example 140 for the main button and 30 for the others.
	/// </summary>
	private static Button AddActionButton(Panel parent, double size, string toolTip, EventHandler<RoutedEventArgs> onClick, out Grid container)
	{
		container = new Grid
		{
			HorizontalAlignment = HorizontalAlignment.Center,
		};
		parent.Children.Add(container);

		container.Children.Add(new Ellipse
		{
			HorizontalAlignment = HorizontalAlignment.Center,
			Height = size,
			Width = size,
			VerticalAlignment = VerticalAlignment.Center,
			RenderTransform = new ScaleTransform(),
		});

		var button = new Button
		{
			Height = size,
			Width = size,
			VerticalAlignment = VerticalAlignment.Center,
			HorizontalAlignment = HorizontalAlignment.Center,
		};
		button.Click += onClick;
		ToolTip.SetTip(button, toolTip);
		container.Children.Add(button);
		return button;
	}

    private async void NewBorderosButton_Click(object? sender, RoutedEventArgs e)
    {
        var topLevel = TopLevel.GetTopLevel(this);
		if (topLevel != null)
		{
			
			var filesResult = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
			{
				AllowMultiple = true,
				Title = Renrozo.Resources.Resources.ChooseAudioFilesOrPlaylists,
				FileTypeFilter = [FileTypes.Mp4Audio, FileTypes.FlacAudio, FileTypes.MP3Audio, FileTypes.M3UPlaylist],
			});
			// An empty result, as after cancelling, leaves the view unchanged.
			if (filesResult.Count > 0)
			{
				
				var route = new OpenMultipleAudioFilesOrPlaylists()
				{
					Files = filesResult.ToArray(),
					
				};
				this.ViewModel!.AppState.Router.Navigate.Execute(route);
			}
		}
		
	}

	private void CreateBorderero_Click(object? sender, RoutedEventArgs e)
	{
		this.ViewModel.AppState.UserProfile.CreateEmptyBordero();
	}

	private async void IsContinouslyRecognizedButton_Click(object? sender, RoutedEventArgs e)
	{
		{
			// In both branches the app-state flag is set before the audio service call.
			if (this.ViewModel.AppState.IsContinouslyRecognized == true)
			{
				this.ViewModel.AppState.IsContinouslyRecognized = false;
				AudioService.StopContinousRecognition();
			}
			else
			{
				// An email shorter than 5 characters or an empty password opens a new profile view
				// with the login request message and does not start recognition.
				if (App.UserProfileViewModel == null ||
				    App.UserProfileViewModel.Email == null ||
				    App.UserProfileViewModel.Email.Length < 5)
				{
					this.ViewModel.AppState.Router.Navigate.Execute(new UserProfileViewModel());
					App.UserProfileViewModel!.ShowLoginRequestMessage = true;
					return;
				}
				if (App.UserProfileViewModel == null ||
				    App.UserProfileViewModel.Password == null ||
				    App.UserProfileViewModel.Password.Length == 0)
				{
					this.ViewModel.AppState.Router.Navigate.Execute(new UserProfileViewModel());
					App.UserProfileViewModel!.ShowLoginRequestMessage = true;
					return;
				}

				this.ViewModel.AppState.IsContinouslyRecognized = true;
				AudioService.StartContinousRecognition();
			}

		}
	}

	private async void DownloadAllBorderos_Click(object? sender, RoutedEventArgs e)
	{
		var topLevel = TopLevel.GetTopLevel(this);

		// Start async operation to open the dialog.
		var directory = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions{AllowMultiple = false, Title = Renrozo.Resources.Resources.ChooseDirectoryToSaveBorderos});
		// Only the first selected folder is used, and each item in AllSongs is written there as a
		// bordero file.
		if(directory.Count > 0){
			foreach(var bordero in this.ViewModel.AllSongs){
				NewVersionService.CreateBorderoFile(directory[0], bordero);
			}
		}
	}	
}
