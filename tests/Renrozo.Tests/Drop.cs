/*
 * Drops local files on a control by resolving each path through its window's storage provider,
 * then raising one drop event that carries them all.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;

namespace Renrozo.Tests;

/// <summary>
/// Drops local files on a control, as a user's drag and drop does.
/// </summary>
internal static class Drop
{
    public static async Task FilesAsync(global::Avalonia.Controls.Control target, params string[] paths)
    {
        // The target must already be in a shown window, or no storage provider is found.
        var storage = global::Avalonia.Controls.TopLevel.GetTopLevel(target)!.StorageProvider;
        var data = new DataTransfer();
        foreach (var path in paths)
        {
            var item = new DataTransferItem();
            item.Set(DataFormat.File, (await storage.TryGetFileFromPathAsync(new Uri(path)))!);
            data.Add(item);
        }
        target.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, target, new Point(1, 1), KeyModifiers.None));
    }
}
