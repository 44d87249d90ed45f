/*
 * Sets up the desktop app at start-up. It builds the service container, installs the crash
 * handler, opens the databases, picks the UI language, then shows the catalogue in a new main
 * window. Start must run before UseSystemLanguage and before any view model is made, because view
 * models draw their services from the provider it returns. The services and both database contexts
 * are singletons shared by every view model. CollectionViewModel is registered as transient, and
 * the other view models are built on demand with ActivatorUtilities.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using DeskSuite.Localization;
using EuroDesk.App.Bootstrap;
using EuroDesk.App.Localization;
using EuroDesk.App.Services;
using EuroDesk.App.ViewModels;
using EuroDesk.App.Views;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Collection;
using EuroDesk.Core.Dashboard;
using EuroDesk.Core.Entities;
using EuroDesk.Core.Export;
using EuroDesk.Core.Images;
using EuroDesk.Core.Pdf;
using EuroDesk.Core.Search;
using EuroDesk.Core.Trays;
using EuroDesk.Data;
using EuroDesk.Infrastructure;
using EuroDesk.Services.Catalogue;
using EuroDesk.Services.Collection;
using EuroDesk.Services.Dashboard;
using EuroDesk.Services.Export;
using EuroDesk.Services.Search;
using EuroDesk.Services.Trays;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace EuroDesk.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // Only the classic desktop lifetime gets a window; under any other lifetime no container
        // is built and no databases are opened.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var sp = Start(new AppPaths());
            // Runs before the first view model is created, so anything built after it reads the
            // chosen culture through Localizer and CoinType.
            UseSystemLanguage();
            var navigation = sp.GetRequiredService<NavigationService>();
            // The content area starts on the catalogue, and MainWindowViewModel receives this same
            // singleton NavigationService, so the window shows what is navigated here.
            navigation.Navigate(ActivatorUtilities.CreateInstance<CatalogueViewModel>(sp));
            desktop.MainWindow = new MainWindow { DataContext = ActivatorUtilities.CreateInstance<MainWindowViewModel>(sp) };
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// The container, then the crash handler, then the databases, so a database that fails to open
    /// has a crash file to be logged to.
    /// </summary>
    public static ServiceProvider Start(AppPaths paths)
    {
        var sp = ConfigureServices(paths).BuildServiceProvider();
        // Needs the built provider to fetch the notification service, so it cannot come before
        // BuildServiceProvider.
        GlobalExceptionHandler.Install(paths, sp.GetRequiredService<NotificationService>());
        AppDatabaseInitializer.Initialize(paths);
        return sp;
    }

    /// <summary>
    /// English when the system's UI language is English, else French; the catalogue's entities
    /// follow the same choice.
    /// </summary>
    public static void UseSystemLanguage()
    {
        Strings.Register();
        // Every non-English UI culture falls back to French; for example, en-GB gives "en" and so
        // English, while de-DE gives "de" and so French.
        var english = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en";
        Localizer.Current.Culture = CultureInfo.GetCultureInfo(english ? "en" : "fr");
        // A delegate rather than a stored flag, so CoinType reads the Localizer's culture each
        // time it asks and follows any later change to it.
        CoinType.IsEnglishProvider = () => Localizer.Current.Culture.TwoLetterISOLanguageName == "en";
    }

    /// <summary>
    /// One shared catalogue context and one user context (the view models rely on one shared
    /// context), the services as singletons, the view models made on demand.
    /// </summary>
    public static ServiceCollection ConfigureServices(AppPaths paths)
    {
        // Static, because the converter and the view models resolve images through
        // ImagePathResolver without the container; it is set before any view model exists.
        ImagePathResolver.ImagesRoot = paths.ImagesDir;
        var s = new ServiceCollection();
        s.AddSingleton(paths);
        // Each context is built once here with a SQLite connection string on the path from
        // AppPaths, then handed to every service that asks for it.
        s.AddSingleton(new CatalogDbContext(new DbContextOptionsBuilder<CatalogDbContext>().UseSqlite("Data Source=" + paths.CatalogDatabase).Options));
        s.AddSingleton(new UserDbContext(new DbContextOptionsBuilder<UserDbContext>().UseSqlite("Data Source=" + paths.UserDatabase).Options));
        s.AddSingleton<IEditorialOverrideService, EditorialOverrideService>();
        s.AddSingleton<CoinTypeResolver>();
        s.AddSingleton<ICatalogueService, CatalogueService>();
        s.AddSingleton<ISearchService, CoinSearchService>();
        s.AddSingleton<IWishlistService, WishlistService>();
        s.AddSingleton<ICollectionService, CollectionService>();
        s.AddSingleton<IDashboardService, DashboardService>();
        s.AddSingleton<ITickerInsightsService, TickerInsightsService>();
        s.AddSingleton<IExportService, CsvExportService>();
        s.AddSingleton<ITrayService, TrayService>();
        s.AddSingleton<IImageStorage, ImageStorage>();
        s.AddSingleton<IImageCropper, ImageCropper>();
        s.AddSingleton<IImageBackgroundRemover, BackgroundRemover>();
        s.AddSingleton<ICoinPdfGenerator, CoinPdfGenerator>();
        s.AddSingleton<NavigationService>();
        s.AddSingleton<NotificationService>();
        s.AddSingleton<DialogService>();
        // Each GetRequiredService call returns a new CollectionViewModel, whose constructor
        // reloads the list, so every return to the collection shows current data.
        s.AddTransient<CollectionViewModel>();
        return s;
    }
}
