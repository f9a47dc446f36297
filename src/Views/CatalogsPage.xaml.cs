/*
 * Lists catalogs loaded through a view model each time the page appears, once the device is
 * online. Tapping the title icon returns to the home page through the app's main page. Picking a
 * catalog opens either its items page or its detail page, depending on whether it has a submenu.
 */
using System;
using Plugin.Connectivity;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using GaldeRix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogsPage : ContentPage
    {
        private CatalogsViewModel viewModel;
        /// <summary>
        /// Evaluated on each access; it is null when the application's main page is not a MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public CatalogsPage()
        {
            InitializeComponent();

            lblMessage.Text = TextResources.Catalogs_MessageLabel;

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { this.GoToHomePage(); })
            });
        }

        async void GoToHomePage()
        {
            await this.RootPage.GoToHomePage();
        }

        async void CatalogsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var catalog = e.SelectedItem as Catalog;

            // Also reached when the selection is cleared below, because that raises this event
            // again with a null item.
            if (catalog == null)
                return;

            if (catalog.HasSubmenu)
                await Navigation.PushAsync(new CatalogItemsPage(catalog.Id, catalog.Name));
            else 
                await Navigation.PushAsync(new CatalogDetailPage(catalog.Name, catalog.Id, null));

            // Clearing the selection lets the same row be picked again after navigating back.
            catalogsListView.SelectedItem = null;
        }

        protected override async void OnAppearing()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(),
                    TextResources.ErrorMessage_NoInternetConection,
                    TextResources.AlertButton_Ok.ToUpper());

                // When offline, nothing is loaded or bound.
                base.OnAppearing();
                return;
            }

            // A fresh view model on every appearance reloads the catalogs whenever the page
            // returns to the front.
            viewModel = new CatalogsViewModel();
            await viewModel.Initialize();

            // Each row gets 100 units of height, so 3 catalogs give a list 300 high.
            if (viewModel.Catalogs.Count > 0)
                catalogsListView.HeightRequest = 100 * viewModel.Catalogs.Count;
            else
            {
                catalogsListView.IsVisible = false;
                lblNoResults.Text = TextResources.Label_NoResults.ToUpper();
                lblNoResults.IsVisible = true;
            }

            this.BindingContext = viewModel;

            base.OnAppearing();
        }
    }
}
