/*
 * Shows a catalog detail page. On each appearance it checks connectivity, builds a view model from
 * the title and the type and item ids given to the constructor, loads its HTML into the web view
 * and fills the filter picker. Picking a filter asks the view model to reload with that filter and
 * redraws the HTML. Tapping the title icon goes back to the home page through the application's
 * MainPage.
 */
using GaldeRix.Common.Resources;
using GaldeRix.ViewModels;
using System;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogDetailPage : ContentPage
    {
        CatalogDetailViewModel viewModel;

        int? CatalogTypeId;
        int? CatalogItemId;

        string _Title;

        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        public CatalogDetailPage(string title, int? catalogTypeId, int? catalogItemId)
        {
            InitializeComponent();
            this._Title = title;
            this.CatalogTypeId = catalogTypeId;
            this.CatalogItemId = catalogItemId;
            this.pkrFilters.Title = TextResources.ButtonLabel_Filters.ToUpper();
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { GoToHomePage(); }) });
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage(); 
        }

        protected override async void OnAppearing()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage
                    .DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());
                // When offline, an alert is shown and the method returns before viewModel is
                // created or any content is loaded.
                base.OnAppearing();
                return;
            }

            // A new view model is built on every appearance, so coming back to the page reloads
            // the content from scratch.
            viewModel = new CatalogDetailViewModel(_Title);
            await viewModel.Initialize(this.CatalogTypeId, this.CatalogItemId);
            if (!string.IsNullOrWhiteSpace(viewModel.HtmlContent))
            {
                wbvDetails.Source = new HtmlWebViewSource() { Html = viewModel.HtmlContent };

            }

            if (viewModel.Filters != null)
            {
                pkrFilters.ItemsSource = viewModel.Filters;
                if (viewModel.Filters.Count > 0)
                {
                    pkrFilters.IsVisible = true;
                }
                else
                {
                    pkrFilters.IsVisible = false;
                    // Collapses grid row 1 to zero height so the hidden picker leaves no gap;
                    // nothing here restores that height.
                    this.gridDetails.RowDefinitions[1].Height = 0;
                }
            }
            base.OnAppearing();
        }

         async void PkrFilters_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            if (picker == null) { return; }

            var selectedItem = picker.SelectedItem as Models.Filter;
            if (selectedItem == null) { return; }

            // A filter Id of 0 or less is sent as null, so Id 0 means no filter, while Id 3 is
            // sent as 3.
            await viewModel.Update(this.CatalogTypeId, this.CatalogItemId, selectedItem.Id > 0 ? selectedItem.Id : (int?)null);


            wbvDetails.Source = new HtmlWebViewSource() { Html = viewModel.HtmlContent };
        }
    }
}
