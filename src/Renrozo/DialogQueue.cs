/*
 * Shows queued windows one at a time as modal dialogs; the head entry, a dialog with its optional
 * owner, stays queued while on screen, and its removal after closing shows the next.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using System.Linq;
using System.Threading.Tasks;

namespace Renrozo {
public static class DialogQueue {
static System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<Window, Window>> queue = new();
/// <summary>
/// A count of exactly one after any add or remove means the head has not been shown yet, so it is
/// shown here.
/// </summary>
static DialogQueue() => queue.CollectionChanged += async (sender, args) => {
												if (queue.Count == 1) {
													var next = queue.First();
													await DialogQueue.ShowAsync(next.Key, next.Value);
												}
											};
public static void Enqueue(this Window window, bool first = false, Window owner = null, bool unique = false) {
	// With unique set, a MessageWindow is dropped if a queued one has the same MainText, ignoring
	// case.
	if (unique && window is MessageWindow vy && queue.Any(x => string.Equals(x.Key is MessageWindow vx ? vx.MainText.Text : null, vy.MainText.Text, System.StringComparison.InvariantCultureIgnoreCase))) {
		return;
	}
	var entry = new System.Collections.Generic.KeyValuePair<Window, Window>(window, owner);
	if (first) { queue.Insert(0, entry); }
	else { queue.Add(entry); }
}
private static async void ShowNext() {
	// Only above one, because a count of one is already handled by the CollectionChanged handler.
	if (queue.Count > 1) {
		var next = queue.First();
		await ShowAsync(next.Key, next.Value);
	}
}
private static async Task ShowAsync(Window dialog, Window owner) {
	await Dispatcher.UIThread.InvokeAsync(async () => {
												var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
												var host = owner ?? lifetime?.MainWindow ?? MainWindow.Instance;
												// With no host, nothing is shown, but the entry is
												// still removed below so the queue moves on.
												if (host == null) { return; }
												MainWindow mainWindow = host as MainWindow;
												if (mainWindow != null) { mainWindow.Overlay.IsVisible = true; }
												// Errors are ignored so the overlay is hidden and
												// the queue still advances.
												try { await dialog.ShowDialog(host); }
												catch { }
												if (mainWindow != null) { mainWindow.Overlay.IsVisible = false; }
												mainWindow = null;
											});
	queue.Remove(queue.First(x => x.Key.Equals(dialog)));
	DialogQueue.ShowNext();
}
}
}
