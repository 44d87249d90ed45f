using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EuroDesk.Services;
using System;

namespace EuroDesk.App.ViewModels;

/// <summary>
/// Represents an item related to a coin, including identification, image path, title, and
/// subtitle information. Suitable for displaying or referencing coin metadata in user interfaces or data
/// processing scenarios.
/// </summary>
/// <param name="Id">The unique identifier for the coin item.</param>
/// <param name="ImagePath">The file path to the image representing the coin.</param>
/// <param name="Title">The title or name of the coin.</param>
/// <param name="Subtitle">A brief descriptive subtitle for the coin, typically providing additional context or details.</param>
public record RelatedCoinItem(Guid Id, string ImagePath, string Title, string Subtitle);

/// <summary>
/// Positional record with value equality: two VariantItems are equal only when Year, MintMark and
/// Mintage all match as strings, so "2002" and " 2002" count as different variants.
/// </summary>
public record VariantItem(string Year, string MintMark, string Mintage);
