/*
 * Common base for view models, the type that ViewLocator matches on.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EuroDesk.App.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
