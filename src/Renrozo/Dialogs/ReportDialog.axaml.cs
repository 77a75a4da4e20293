/*
 * Shows a report form whose send button packs the title, artist and composers text into ClickArgs
 * for PrimaryButtonClick subscribers, and whose close button raises CloseButtonClick; both then
 * close the window. Callers can await WaitForUserDecisionAsync, which resumes once the window's
 * Closed handler releases its semaphore.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Renrozo.Resources;
using Renrozo.Extensions;
using Renrozo.Controls;
using System;
using System.Threading;
using System.Threading.Tasks;
using Renrozo.Enums;
using Renrozo.Models;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Refit;
using Splat;

namespace Renrozo.Dialogs;

public partial class ReportDialog : Window
{
	public ReportDialog()
	{
		InitializeComponent(true);
	}

	public string TitleText { get; set; } = global::Renrozo.Resources.Resources.ReportTrack;
	private void Window_OnOpened(object? sender, EventArgs e)
	{

	}
	
	private EventHandler CloseButtonClickEvent;
	private void CloseButton_Click(object? sender, RoutedEventArgs e)
	{
		// Subscribers run before Close, so they still see the open window and its fields.
		CloseButtonClickEvent?.Invoke(sender, e);
		base.Close();
	}
	
	public event EventHandler CloseButtonClick
	{
		add => CloseButtonClickEvent += value;
		remove => CloseButtonClickEvent -= value;
	}
	
	private EventHandler<ClickArgs> PrimaryButtonClickEvent;
	private void SendButton_Click(object? sender, RoutedEventArgs e)
	{
		ClickArgs args = new();
		args.ReportTitleData = ReportTitleTextBlock.Text;
		args.ReportArtistData = ReportArtistTextBlock.Text;
		args.ReportComposersData = ReportComposersTextBlock.Text;
		
		PrimaryButtonClickEvent?.Invoke(sender, args);
		base.Close();
	}
	public event EventHandler<ClickArgs> PrimaryButtonClick
	{
		add => PrimaryButtonClickEvent += value;
		remove => PrimaryButtonClickEvent -= value;
	}
	

	
	private SemaphoreSlim _waitForCloseSemaphore;
	public async Task WaitForUserDecisionAsync()
	{
		// Count zero makes the await block until Window_OnClosed releases it, so this must run
		// while the window is still open.
		_waitForCloseSemaphore = new SemaphoreSlim(0);
		await _waitForCloseSemaphore.WaitAsync();
	}
	private void Window_OnClosed(object? sender, EventArgs e)
	{
		// Null-conditional because the window may close without anyone having awaited a decision.
		_waitForCloseSemaphore?.Release();
		_waitForCloseSemaphore?.Dispose();
	}
}
