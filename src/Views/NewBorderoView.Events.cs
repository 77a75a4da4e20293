/*
 * Event-handling part of the bordero view that wires the view to its controller and keeps the UI
 * in step with it. It covers teardown when the view closes, starting and stopping listening,
 * switching controls for the current acquisition mode, and importing files. Slow work such as
 * stopping capture or checking files runs on the thread pool, and every control change is
 * marshalled through Dispatcher.UIThread. The methods share _newBorderoController, which OnClosed
 * sets to null, and _recognitionTextSemaphore.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Avalonia;
using Pages;
using Models;
using Models;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System.Text.Json;
using Refit;
using Microsoft.EntityFrameworkCore;
using System.Net.Http;
using System.Security.Cryptography;
using Avalonia.Platform.Storage;

namespace Views;

public partial class NewBorderoView : ReactiveUserControl<global::Pages.NewBorderoViewModel>
{
	/// <summary>
	/// Every handler is detached before the controller is released, so no controller event reaches
	/// this view after it closes. Afterwards the null checks in StopAndResumeListeningAsync and
	/// ImportFilesAsync skip their controller calls.
	/// </summary>
	private async void OnClosed(EventArgs e)
	{
		// Removing with a new delegate works because delegates compare equal when their target and
		// method match.
		_newBorderoController.RemoveSongRecognisedHandler(new EventHandler<global::Models.AcquiredSong>(OnSongRecognized));
		_dataContext.NavigatedFrom -= OnPageLeft;
		ControllerBase.RemoveProfileChangedHandler(new EventHandler(OnProfileChanged));
		ControllerBase.RemoveListeningTickHandler(new EventHandler<global::Models.ListeningTickEventArgs>(OnListeningTick));
		ControllerBase.RemovePageModeHandler(new EventHandler<global::Models.PageModeEventArgs>(OnPageModeChanged));
		_newBorderoController.ListeningFailed -= OnCaptureFailed;
		await Dispatcher.UIThread.InvokeAsync(ResetAnimationsAndDisableDragDrop);

		_newBorderoController.DetachFromCapture();
		_newBorderoController = null;

		// The semaphore is disposed last, after the awaited UI reset has finished.
		_recognitionTextSemaphore?.Dispose();
	}

	/// <summary>
	/// Uses async void so callers needing a void callback can fire it without waiting for the
	/// prompt.
	/// </summary>
	private async void ShowIdlePrompt()
	{
		await ShowPromptAsync(false);
	}

	private async void StartDownloadAnimationOnUiThread()
	{
		await Dispatcher.UIThread.InvokeAsync(StartDownloadAnimation);
	}

	private async Task StopAndResumeListeningAsync()
	{
		// When the controller reports 뗾 as true, StopListeningAsync is awaited before the view is refreshed, so the
		// refresh sees its result.
		if (_newBorderoController != null && _newBorderoController.IsCapturing())
		{
			await StopListeningAsync();
		}

		// The idle UI is restored whether or not capture had to be stopped first.
		await Dispatcher.UIThread.InvokeAsync(ShowStartListening);

		_newBorderoController?.SetRecognitionEnabled(true);

		// The listening-tick handler is attached only in this branch, and CountListeningTimeAsync runs off the UI thread without
		// being awaited.
		if (_newBorderoController != null && _newBorderoController.IsListeningLive())
		{
			ControllerBase.AddListeningTickHandler(new EventHandler<global::Models.ListeningTickEventArgs>(OnListeningTick));
			_ = Task.Run(CountListeningTimeAsync);
		}
	}

	private async void ResetListenButtonText()
	{
		// Click handlers are removed while the text is reset and added back afterwards. Each
		// button then ends with exactly one subscription, even if one already existed.
		RenrozoButton.Click -= RenrozoButton_Click;
		InserisciManualeButton.Click -= InserisciManualeButton_Click;
		ScegliFileButton.Click -= ScegliFileButton_Click;
		DownloadButton.Click -= DownloadButton_Click;

		await Dispatcher.UIThread.InvokeAsync(SetStartListeningText);

		ScegliFileButton.Click += ScegliFileButton_Click;
		RenrozoButton.Click += RenrozoButton_Click;
		InserisciManualeButton.Click += InserisciManualeButton_Click;
		DownloadButton.Click += DownloadButton_Click;
	}

	/// <summary>
	/// The semaphore makes overlapping show and hide calls run one at a time. Hiding also clears
	/// the text, so stale recognition output is not shown when it becomes visible again.
	/// </summary>
	private async Task SetRecognitionTextVisibleAsync(bool show)
	{
		// The visibility change waits until the semaphore is held.
		if (_recognitionTextSemaphore != null)
			await _recognitionTextSemaphore.WaitAsync();

		await Dispatcher.UIThread.InvokeAsync(() =>
		{
			_recognitionText.IsVisible = show;
			if (!show)
			{
				_recognitionText.Text = string.Empty;
			}
		});

		// The semaphore is released only after the dispatcher call completes, so the next caller
		// sees this change applied.
		_recognitionTextSemaphore?.Release();
	}

	private async Task ApplyAppModeAsync(global::Models.AcquisitionMode appMode)
	{
		var subscriptionType = _newBorderoController.CurrentPlan();
		// The download button appears only on the AbbonamentoLocale plan when the controller
		// reports device history.
		var showDownloadButton = subscriptionType == global::Renrozo.SubscriptionType.AbbonamentoLocale && _newBorderoController.HasDeviceHistory();
		var isRecording = _newBorderoController != null && !_newBorderoController.IsCapturing();

		await Dispatcher.UIThread.InvokeAsync(async () =>
		{
			В_ЗДешь.IsEnabled = appMode != global::Models.AcquisitionMode.ExtraPor;
			DownloadButton!.IsEnabled = appMode != global::Models.AcquisitionMode.CIO;
			DownloadButton!.ShowButton = showDownloadButton;
			_optionsStackPanel.IsVisible = appMode != global::Models.AcquisitionMode.ExtraPor;
			_renrozoButtonsStackPanel.IsVisible = appMode == global::Models.AcquisitionMode.Начинально;
			// ExcelButton is computed from término's visibility before the switch changes it. The
			// ExtraPor and both local modes then force ExcelButton hidden. For example, in CIO
			// mode DownloadButton is disabled, término is shown and the button text comes from the
			// "Check_in" resource.
			ExcelButton.IsVisible = término.IsVisible || _inputToggleSwitch.IsChecked == true;
			_inputDeviceDescriptionDocument.IsEnabled = !isRecording;
			InputDeviceDescription.IsEnabled = !isRecording;
			InputDevice.IsEnabled = !isRecording && appMode != global::Models.AcquisitionMode.ExtraPor;

			switch (appMode)
			{
				case global::Models.AcquisitionMode.Начинально:
					// FindResource may return null, and the ?. then sets ButtonContent to null.
					DownloadButton!.ButtonContent = this.FindResource("Scarica")?.ToString();
					break;
				case global::Models.AcquisitionMode.ExtraPor:
					término.IsVisible = false;
					ExcelButton.IsVisible = false;
					break;
				case global::Models.AcquisitionMode.локальΓACIОHilolKалJahAJAHнюн:
					término.IsVisible = false;
					ExcelButton.IsVisible = false;
					DownloadButton!.ButtonContent = this.FindResource("Cumpara")?.ToString();
					break;
				case global::Models.AcquisitionMode.localAbbonamento:
					término.IsVisible = false;
					ExcelButton.IsVisible = false;
					DownloadButton!.ButtonContent = this.FindResource("AbbonamentoLocale")?.ToString();
					break;
				case global::Models.AcquisitionMode.CIO:
					término.IsVisible = true;
					DownloadButton!.ButtonContent = this.FindResource("Check_in")?.ToString();
					break;
			}
		});
	}

	private async Task StopListeningInBackgroundAsync()
	{
		// The listening-tick handler is detached before StopListeningAndCapture runs in the background, so that work raises no
		// updates into this view.
		ControllerBase.RemoveListeningTickHandler(new EventHandler<global::Models.ListeningTickEventArgs>(OnListeningTick));
		// Awaiting Task.Run keeps the stop off the UI thread but still orders it before the idle
		// UI is shown.
		await Task.Run(StopListeningAndCapture);
		await Dispatcher.UIThread.InvokeAsync(ShowStartListening);
	}

	private async Task ImportFilesAsync(IEnumerable<string> files)
	{
		if (_newBorderoController == null)
		{
			return;
		}

		// The existence checks run on the thread pool, and missing paths are kept rather than
		// dropped. For example, given "a.mp3" and "gone.mp3" where only the first exists, fileList
		// is ["a.mp3"] and fileNotFoundList is ["gone.mp3"], each in input order.
		var (fileList, fileNotFoundList) = await Task.Run(() =>
		{
			var fileList = new List<string>();
			var fileNotFoundList = new List<string>();
			foreach (var file in files)
			{
				if (!File.Exists(file))
				{
					fileNotFoundList.Add(file);
					continue;
				}
				fileList.Add(file);
			}
			return (fileList, fileNotFoundList);
		});
		await Dispatcher.UIThread.InvokeAsync(async () =>
		{
			// Both lists go to ExpandPlaylistsAsync on the UI thread.
			await ExpandPlaylistsAsync(true, fileList, fileNotFoundList);
		});
	}
}
