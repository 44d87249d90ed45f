/*
 * Lets the user drag a rectangle over a displayed image and turns it into a crop given as
 * fractions of the image. The press, move and release handlers grow the rectangle on the canvas
 * and keep drag and selection state in three fields. The apply handler maps the rectangle from
 * canvas coordinates into the image's centered display area and passes the fractions to the view
 * model, or commits without a region when no usable selection exists.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using EuroDesk.App.ViewModels;

namespace EuroDesk.App.Views;

public partial class CollectionCoinEditView : UserControl
{
    private Avalonia.Point _cropStart;
    private bool _cropDragging;
    /// <summary>
    /// Set only on release, and only when the rectangle is at least 6 by 6, so a plain click does
    /// not count as a selection.
    /// </summary>
    private bool _hasSelection;

    public CollectionCoinEditView()
    {
        InitializeComponent();
    }

    private void OnCropPressed(object? sender, PointerPressedEventArgs e)
    {
        _cropStart = e.GetPosition(CropCanvas);
        _cropDragging = true;
        _hasSelection = false;
        Canvas.SetLeft(CropRect, _cropStart.X);
        Canvas.SetTop(CropRect, _cropStart.Y);
        CropRect.Width = 0;
        CropRect.Height = 0;
        CropRect.IsVisible = true;
        // Capture keeps move and release events on the canvas even after the pointer leaves it, so
        // the drag always ends.
        e.Pointer.Capture(CropCanvas);
    }

    private void OnCropMoved(object? sender, PointerEventArgs e)
    {
        if (!_cropDragging)
        {
            return;
        }

        var pos = e.GetPosition(CropCanvas);
        // Taking the minimum corner lets the drag run in any direction; start (100,80) to (40,120)
        // gives left 40, top 80, width 60, height 40.
        var left = Math.Min(pos.X, _cropStart.X);
        var top = Math.Min(pos.Y, _cropStart.Y);
        Canvas.SetLeft(CropRect, left);
        Canvas.SetTop(CropRect, top);
        CropRect.Width = Math.Abs(pos.X - _cropStart.X);
        CropRect.Height = Math.Abs(pos.Y - _cropStart.Y);
    }

    private void OnCropReleased(object? sender, PointerReleasedEventArgs e)
    {
        _cropDragging = false;
        e.Pointer.Capture(null);
        _hasSelection = CropRect.Width >= 6 && CropRect.Height >= 6;
    }

    private void OnCropApply(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as CollectionCoinEditViewModel;
        if (vm is null)
        {
            return;
        }

        // Without a selection or a bitmap source, the crop is committed with no region.
        if (!_hasSelection || CropImage.Source is not Bitmap source)
        {
            vm.CommitCrop();
            ResetSelection();
            return;
        }

        var canvasW = CropCanvas.Bounds.Width;
        var canvasH = CropCanvas.Bounds.Height;
        var imgW = (double)source.PixelSize.Width;
        var imgH = (double)source.PixelSize.Height;
        // A zero size here would divide by zero in the fit calculation below.
        if (canvasW <= 0 || canvasH <= 0 || imgW <= 0 || imgH <= 0)
        {
            vm.CommitCrop();
            ResetSelection();
            return;
        }

        // This matches a uniformly scaled image centered in the canvas; a 400x300 canvas and an
        // 800x400 image give scale 0.5, display 400x200, offsets 0 and 50.
        var fitScale = Math.Min(canvasW / imgW, canvasH / imgH);
        var displayW = imgW * fitScale;
        var displayH = imgH * fitScale;
        var offsetX = (canvasW - displayW) / 2;
        var offsetY = (canvasH - displayH) / 2;

        var left = Canvas.GetLeft(CropRect);
        var top = Canvas.GetTop(CropRect);

        // Continuing that example, a top of 100 gives normY = (100 - 50) / 200 = 0.25.
        var normX = Math.Clamp((left - offsetX) / displayW, 0, 0.99);
        var normY = Math.Clamp((top - offsetY) / displayH, 0, 0.99);
        // The size runs from the clamped start to the selection's far edge, so a start in the
        // margin around the image does not stretch the crop. Capping at 1 - normX keeps the crop
        // inside the image; since normX is at most 0.99, the upper bound never falls below 0.01,
        // as Math.Clamp requires.
        var normW = Math.Clamp((left + CropRect.Width - offsetX) / displayW - normX, 0.01, 1 - normX);
        var normH = Math.Clamp((top + CropRect.Height - offsetY) / displayH - normY, 0.01, 1 - normY);

        vm.ApplyCrop(normX, normY, normW, normH);
        ResetSelection();
    }

    /// <summary>
    /// Clearing the state and hiding the rectangle means the next press starts a fresh selection.
    /// </summary>
    private void ResetSelection()
    {
        _hasSelection = false;
        _cropDragging = false;
        CropRect.IsVisible = false;
        CropRect.Width = 0;
        CropRect.Height = 0;
    }
}
