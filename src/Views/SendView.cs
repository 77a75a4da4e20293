/*
 * Runs the bordero send screen, with the upload playlist controller holding the bordero state. On
 * load it fills the view from the controller and watches the main window's size. It also deletes a
 * bordero that has no songs. The name box and the delete button send their changes back through
 * the same controller. Compiling gets a destination path and uploads the setlist on a worker
 * thread, showing a progress bar around each slow step. It may then deliver the bordero after the
 * user confirms, and passes the result on to PassaProssimoProceso.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ReactiveUI.Avalonia;
using Pages;

namespace Views;

public partial class SendView : ReactiveUserControl<SendViewModel>
{
	private async void ScrollViewer_Loaded(object? sender, RoutedEventArgs e)
	{
		// Runs the scroll viewer refresh through the UI thread dispatcher and waits for it to
		// finish.
		await Dispatcher.UIThread.InvokeAsync(AggiornaScrollViewer);
	}

	private async Task UserControl_Loaded(object? sender, RoutedEventArgs e)
	{
		if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
		{
			// The new margin is the existing one plus 6 on top, so a top margin of 4 becomes 10.
			DataBorderoStackPanel.Margin = DataBorderoStackPanel.Margin + new Thickness(0, 6, 0, 0);
		}

		await InizializzaBordero(_uploadPlaylistController.GetBorderoCorrente());

		NomeBorderoText.Text = _uploadPlaylistController.GeraNomeDoBordero();

		IObservable<Size> observable = MainViewHelper.GetMainView().GetObservable(TopLevel.ClientSizeProperty);

		// OnSizeChanged runs on each client size change, and the subscription is kept in
		// _sizeChangedDisposable.
		_sizeChangedDisposable = observable.Subscribe(OnSizeChanged);

		// An empty bordero is deleted and its selection cleared as soon as the view loads.
		if (_uploadPlaylistController.GetCanzoneNelBordero().Count < 1)
		{
			await EliminaBordero();
			await _uploadPlaylistController.PulisceBorderoSelezionato();
		}
	}

	private async Task NomeBorderoText_LostFocus(object? sender, RoutedEventArgs e)
	{
		// An emptied box gets the generated name back.
		if (string.IsNullOrEmpty(NomeBorderoText.Text))
		{
			if (_uploadPlaylistController is not null)
				NomeBorderoText.Text = _uploadPlaylistController.GeraNomeDoBordero();
			return;
		}

		NomeBorderoText.CaretIndex = 0;

		if (_uploadPlaylistController is not null)
		{
			bool borderoModificato = await _uploadPlaylistController.ImpostaNomeBordero(NomeBorderoText.Text);

			// The controller can refuse the name, and then the generated name is shown again.
			if (!borderoModificato)
				NomeBorderoText.Text = _uploadPlaylistController.GeraNomeDoBordero();
		}
	}

	private async Task EliminaBordero_Click(object? sender, RoutedEventArgs e)
	{
		ListaPM.SelectedItem = null;

		if (_uploadPlaylistController is not null)
			await _uploadPlaylistController.NessunBorderoSelezionato();
			
		// Disabling the button and deleting the bordero still run when the controller is null;
		// only the controller calls are skipped.
		CompilaBorderoButton.IsEnabled = false;
		await EliminaBordero();

		if (_uploadPlaylistController is not null)
			await _uploadPlaylistController.PulisceBorderoSelezionato();
	}

	private async void CompilaBordero_Click(object? sender, RoutedEventArgs e)
	{
		if (_uploadPlaylistController is null)
			return;

		string borderoType = await _uploadPlaylistController.GetBorderoName();
		var borderoItem = await _uploadPlaylistController.GetCurrentBordero();
		if (borderoItem is null)
			return;

		// These two bordero types are matched case-insensitively. They only show a message and
		// change nothing.
		if (string.Equals(borderoType, Calmevo.GetSemCartãoType(), StringComparison.InvariantCultureIgnoreCase) ||
		    string.Equals(borderoType, Calmevo.GetSelecaoDuploType(), StringComparison.InvariantCultureIgnoreCase))
		{
			HelperControl.ShowMessageBox(new MainWindow(Renrozo.Resources.Resources.CantCompileBordero107C, Renrozo.Resources.Resources.Ok));
		}
		else
		{
			_uploadPlaylistController?.ShowProgressBar(new ProgressBarHelper(Renrozo.Resources.Resources.SiaeBorderoUploadInProgress,
				false));

			if (_uploadPlaylistController is not null)
			{
				// If the destination path is empty, the handler ends without uploading.
				string destinationPath = await Task.Run(() => _uploadPlaylistController.GetDestinationPathAsync());

				_uploadPlaylistController?.HideProgressBar();

				// Calmevo.GetCancel() is a sentinel path meaning the user backed out of choosing a
				// destination; the report selection is shown again instead of uploading.
				if (!string.IsNullOrEmpty(destinationPath) && string.Equals(destinationPath, Calmevo.GetCancel(), StringComparison.InvariantCultureIgnoreCase))
				{
					await SelezionaBordEro();
				}
				else if (!string.IsNullOrEmpty(destinationPath))
				{
					_uploadPlaylistController?.ShowProgressBar(new ProgressBarHelper(
						Renrozo.Resources.Resources.SongsUploadOnBorderoInProgress, false));

					if(_uploadPlaylistController is not null)
					{
						var setlistResult = await Task.Run(() => _uploadPlaylistController.UploadFilesPersonal(borderoItem.CurrentBorderoName));
						// The upload returns whether delivery should be offered and the setlist
						// id. Both are needed: with an id of 1 or less, no prompt is shown and
						// deliverySucceeded stays false.
						var shouldDeliverBordero = setlistResult.Item1;
						var setlistId = setlistResult.Item2;
						_uploadPlaylistController?.HideProgressBar();
						bool deliverySucceeded = false;

						if (shouldDeliverBordero && setlistId > 1)
						{
							var confirmDelivery = new MainWindow(Renrozo.Resources.Resources.ConfirmAutomaticBorderoDelivery,
								Renrozo.Resources.Resources.DeliverBordero,
								Renrozo.Resources.Resources.Cancel);
							bool deliveryCancelled = false;

							// Ok sets the flag, but the real delivery result replaces it below.
							// Cancel returns before delivery and before PassaProssimoProceso.
							confirmDelivery.OkClick += (_, __) => deliverySucceeded = true;
							confirmDelivery.CancelClick += (_, __) => deliveryCancelled = true;
							HelperControl.ShowMessageBox(confirmDelivery);

							await confirmDelivery.OkContinue();

							if (deliveryCancelled)
								return;

							_uploadPlaylistController?.ShowProgressBar(new ProgressBarHelper(
								Renrozo.Resources.Resources.BorderoDeliveryInProgress, false));

							bool deliveryResult = await Task.Run(() => DeliverBorderoAsync(setlistId));
							deliverySucceeded = deliveryResult;
							_uploadPlaylistController?.HideProgressBar();
						}

						// Receives false when delivery was not offered or did not succeed.
						PassaProssimoProceso(deliverySucceeded, borderoItem.CurrentPmId);
					}
				}
			}
		}
	}
}
