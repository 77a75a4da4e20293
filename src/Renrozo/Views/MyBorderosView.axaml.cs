/*
 * Code-behind for a reactive view that, once initialized, queues a macOS-only top margin on
 * MainPanel and subscribes to the view model's NavigatedFrom event, detaching after it first
 * fires.
 */
using System;
using System.Runtime.InteropServices;
using global::Avalonia.Threading;
using Renrozo.ViewModels;
using ReactiveUI.Avalonia;

namespace Renrozo.Views;

public partial class MyBorderosView : ReactiveUserControl<Pages.MyBorderosViewModel>
{
    private Pages.MyBorderosViewModel _dataContext => DataContext as Pages.MyBorderosViewModel;

    public MyBorderosView()
    {
        InitializeComponent();
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Queued on the UI dispatcher, so the margin adjustment runs as a separate dispatcher
        // operation.
        Dispatcher.UIThread.InvokeAsync(EnsureOnOSXPlatform);
        _dataContext.NavigatedFrom += OnNavigatedFrom;
    }

    private void OnNavigatedFrom(object? sender, EventArgs e)
    {
        // Unsubscribing stops the view model from keeping a reference to this view.
        _dataContext.NavigatedFrom -= OnNavigatedFrom;
    }

    private void EnsureOnOSXPlatform()
    {
        // Adds 8 to MainPanel's existing top margin rather than replacing it.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) MainPanel.Margin += new global::Avalonia.Thickness(0, 8, 0, 0);
    }
}
