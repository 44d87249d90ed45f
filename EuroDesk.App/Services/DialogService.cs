/*
 * Shows modal confirmations and the save and open file pickers, each owned by the desktop main
 * window. Every method first looks up that window and returns a neutral answer, false or null,
 * when there is none. The methods are virtual, so a subclass can replace the dialogs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Platform.Storage;

namespace EuroDesk.App.Services;

/// <summary>Confirmations et sélecteurs de fichiers, sur la fenêtre principale.</summary>
public class DialogService
{
    /// <summary>
    /// Read on each call rather than cached, so it follows whatever window the lifetime holds at
    /// that moment.
    /// </summary>
    private static Window? Owner =>
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    public virtual async Task<bool> ConfirmAsync(string title, string message)
    {
        if (Owner is not { } owner) return false;
        var dialog = new Window
        {
            Title = title, Width = 420, SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, CanResize = false,
        };
        var yes = new Button { Content = L.T("DialogYes"), Classes = { "accent" } };
        var no = new Button { Content = L.T("DialogNo") };
        yes.Click += (_, _) => dialog.Close(true);
        no.Click += (_, _) => dialog.Close(false);
        dialog.Content = new StackPanel
        {
            Margin = new Thickness(20), Spacing = 16,
            Children =
            {
                new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { no, yes } },
            },
        };
        // Closing the window without either button yields default(bool), so dismissing the dialog
        // counts as a no.
        return await dialog.ShowDialog<bool>(owner);
    }

    public virtual async Task<string?> SaveFileAsync(string suggestedName, string extension, string description)
    {
        if (Owner is not { } owner) return null;
        var file = await owner.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = suggestedName + "." + extension,
            DefaultExtension = extension,
            FileTypeChoices = [new FilePickerFileType(description) { Patterns = ["*." + extension] }],
        });
        // TryGetLocalPath gives null for a file that has no local path, and a cancelled picker
        // gives a null file; both reach callers as null.
        return file?.TryGetLocalPath();
    }

    public virtual async Task<string?> PickImageAsync()
    {
        if (Owner is not { } owner) return null;
        var files = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [FilePickerFileTypes.ImageAll],
        });
        // A cancelled picker returns an empty list, so Count is checked before indexing.
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }
}
