/*
 * Drives the catalogue view model through an AppHarness whose catalogue holds thirty generated
 * types. The tests check paging, filters, search with its detail, wishlist toggling and confirmed
 * deletion. Each test creates the view model, which starts loading by itself, and then waits on
 * its ResultSummary and IsBusy. The harness and its temp data root are disposed after each test.
 */
using EuroDesk.App.Services;
using EuroDesk.App.ViewModels;
using EuroDesk.Core;
using EuroDesk.Core.Catalogue;
using EuroDesk.Core.Entities;
using Xunit;

namespace EuroDesk.Tests.App;

/// <summary>The catalogue screen's jobs through CatalogueViewModel on the app's own services.</summary>
[Collection("Static language")]
public class CatalogueTests : IDisposable
{
    /// <summary>
    /// Types cycle through these amounts by index modulo 8. Only the types at indexes 7, 15 and 23
    /// get 200, and those are the three the "2 euro" filter is expected to find.
    /// </summary>
    private static readonly int[] Cents = [1, 2, 5, 10, 20, 50, 100, 200];
    private readonly AppHarness _app;

    public CatalogueTests()
    {
        // 30 types: 15 French, 15 German, one a commemorative with a theme.
        var types = Enumerable.Range(0, 30)
            .Select(i => TestDb.Type(i % 2 == 0 ? "France" : "Allemagne", Cents[i % 8], 2000 + i)).ToArray();
        types[0].Kind = CoinKind.Commemorative2Euro;
        types[0].Theme = "Traité de Rome";
        types[0].Mint = "Pessac";
        _app = new AppHarness(types);
    }

    private async Task<CatalogueViewModel> OpenAsync()
    {
        var vm = _app.Create<CatalogueViewModel>();
        await AppHarness.Until(() => vm.ResultSummary != "" && !vm.IsBusy);
        return vm;
    }

    private static async Task Reload(CatalogueViewModel vm, Action change)
    {
        // Emptying the summary first keeps the wait from passing on the previous load's text.
        vm.ResultSummary = "";
        change();
        await AppHarness.Until(() => vm.ResultSummary != "" && !vm.IsBusy);
    }

    [Fact]
    public async Task Lists_the_first_page_and_pages_on()
    {
        var vm = await OpenAsync();
        // The first page holds 25 of the 30 types, so there are two pages and the second holds the
        // remaining 5.
        Assert.Equal(25, vm.Items.Count);
        Assert.StartsWith("30", vm.ResultSummary);
        Assert.Equal($"{L.T("CatPage")} 1 / 2", vm.PageInfo);
        Assert.False(vm.CanPrev);

        await Reload(vm, () => vm.NextPageCommand.Execute(null));
        Assert.Equal(5, vm.Items.Count);
        Assert.False(vm.CanNext);

        // A 50-item page holds all 30 types, so there is no next page.
        await Reload(vm, () => vm.SelectedPageSize = "50");
        Assert.Equal(30, vm.Items.Count);
        Assert.False(vm.CanNext);
    }

    [Fact]
    public async Task Filters_by_country_denomination_and_nature_and_resets()
    {
        var vm = await OpenAsync();
        Assert.Contains("France", vm.CountryOptions);
        await Reload(vm, () => vm.SelectedCountry = "France");
        Assert.All(vm.Items, i => Assert.Equal("France", i.Authority));
        Assert.Equal(15, vm.Items.Count);

        await Reload(vm, () => vm.SelectedNature = L.T("NatureCommemorative"));
        Assert.Single(vm.Items);

        await Reload(vm, () => vm.ResetFiltersCommand.Execute(null));
        await Reload(vm, () => vm.SelectedDenomination = "2 euro");
        Assert.Equal(3, vm.Items.Count);
    }

    [Fact]
    public async Task Filters_by_a_country_shown_in_English()
    {
        // The provider is static and shared, so the finally resets it and later tests see the
        // French names again.
        CoinType.IsEnglishProvider = () => true;
        try
        {
            var vm = await OpenAsync();
            Assert.Contains("Germany", vm.CountryOptions);
            await Reload(vm, () => vm.SelectedCountry = "Germany");
            Assert.Equal(15, vm.Items.Count);
            Assert.All(vm.Items, i => Assert.Equal("Germany", i.Authority));
        }
        finally { CoinType.IsEnglishProvider = null; }
    }

    [Fact]
    public async Task Searches_and_shows_the_detail_of_a_selected_item()
    {
        var vm = await OpenAsync();
        // Only the commemorative type's theme contains "Rome", and the lower-case query is
        // expected to match it.
        await Reload(vm, () => vm.Query = "rome");
        var item = Assert.Single(vm.Items);

        await vm.SelectAsync(item);
        Assert.True(vm.DetailVisible && item.IsSelected);
        Assert.Equal("France", vm.DetailAuthority);
        Assert.Equal("Pessac", vm.DetailMint);
        Assert.Equal(L.T("CatNatureCommemorativeSingular"), vm.DetailNature);
        Assert.Equal(1, vm.DetailTab);   // no description: the characteristics tab
    }

    [Fact]
    public async Task A_toggled_wish_survives_a_reload()
    {
        var vm = await OpenAsync();
        var id = vm.Items[0].Id;
        await vm.ToggleWishlistAsync(vm.Items[0]);
        Assert.True(await _app.Get<IWishlistService>().IsWantedAsync(id));

        await Reload(vm, () => vm.SelectedPageSize = "50");
        Assert.True(vm.Items.Single(i => i.Id == id).IsWanted);
    }

    [Fact]
    public async Task Deletes_a_type_only_after_confirmation()
    {
        var vm = await OpenAsync();
        var item = vm.Items[0];
        // A refused confirmation must leave all 30 types in place.
        _app.Dialogs.Confirm = false;
        await vm.DeleteTypeAsync(item);
        Assert.Equal(30, await _app.Get<ICatalogueService>().CountAsync());

        _app.Dialogs.Confirm = true;
        await vm.DeleteTypeAsync(item);
        Assert.DoesNotContain(item, vm.Items);
        Assert.Equal(29, await _app.Get<ICatalogueService>().CountAsync());
    }

    public void Dispose() => _app.Dispose();
}
