namespace EuroDesk.Infrastructure;

/// <summary>
/// Every file and folder the app writes, under one data root: by default the user's local
/// application data folder + "EuroDesk"; a test passes a temp folder instead.
/// </summary>
public class AppPaths
{
    public AppPaths()
        : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EuroDesk"))
    {
    }

    public AppPaths(string root)
    {
        Root = root;
    }

    /// <summary>The data root that holds everything below.</summary>
    public string Root { get; }

    /// <summary>The legacy single database, split by DbSplitMigrator into the two below.</summary>
    public string Database => Path.Combine(Root, "eurodesk.db");
    /// <summary>The catalogue, replaced whenever the reference changes.</summary>
    public string CatalogDatabase => Path.Combine(Root, "catalog.db");
    /// <summary>The user's own data (collection, wishlist, overrides); never replaced.</summary>
    public string UserDatabase => Path.Combine(Root, "user.db");
    /// <summary>A downloaded catalogue waiting to replace CatalogDatabase at the next start.</summary>
    public string StagedCatalogDatabase => Path.Combine(Root, "catalog.staged.db");
    /// <summary>The version of the staged catalogue; becomes CatalogVersionFile when it is applied.</summary>
    public string PendingCatalogVersionFile => Path.Combine(Root, "catalog.version.pending");
    public string CatalogVersionFile => Path.Combine(Root, "catalog.version");
    /// <summary>The SHA-256 of the reference file the catalogue was last copied from.</summary>
    public string CatalogHashFile => Path.Combine(Root, "catalog.hash");
    public string CrashLogFile => Path.Combine(Root, "crash.log");

    /// <summary>The images root: stored relative paths such as "reference/x.png" resolve against it.</summary>
    public string ImagesDir => Path.Combine(Root, "images");
    /// <summary>The catalogue images copied from the reference.</summary>
    public string ReferenceImagesDir => Path.Combine(ImagesDir, "reference");
    /// <summary>The user's own photos, copied in by ImageStorage.</summary>
    public string CollectionImagesDir => Path.Combine(ImagesDir, "collection");

    /// <summary>Creates the data root and the image folders; existing folders are left as they are.</summary>
    public void EnsureDirectories()
    {
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(ReferenceImagesDir);
        Directory.CreateDirectory(CollectionImagesDir);
    }
}
