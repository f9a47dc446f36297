/*
 * Lists the services of one service type. The constructor stores the type id, picks the header
 * image from it and sends a tap on the title icon to the root page's home navigation. Each time
 * the page appears, it checks the connection and builds and loads a new view model. It then shows
 * the list or a no-results label and binds the view model last. Selecting an item opens a detail
 * page that receives the item's name and id and the type id.
 */
using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using GaldeRix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServicesPage : ContentPage
    {
        ServicesViewModel viewModel;
        /// <summary>
        /// Resolved from the application's current main page on each access rather than cached.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        int ServiceTypeId;
        public ServicesPage(int serviceTypeId)
        {
            InitializeComponent();

            ServiceTypeId = serviceTypeId;
            // For example, type id 3 gives "Img_Servicios_3.png".
            imgServiceType.Source = "Img_Servicios_" + serviceTypeId + ".png";

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    this.GoToHomePage();
                })
            });
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        async void ServicesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ServiceItem;
            // Clearing the selection later raises this handler again with a null item, and this
            // check turns that second call into a no-op.
            if (item == null)
                return;

            await Navigation.PushAsync(new ServiceDetailPage(item.Name, item.Id, ServiceTypeId));

            // Manually deselect item.
            servicesListView.SelectedItem = null;
        }

        protected override async void OnAppearing()
        {
            // Without a connection, the view model is not rebuilt, so the list keeps whatever an
            // earlier appearance loaded.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(),
                                                         TextResources.ErrorMessage_NoInternetConection,
                                                         TextResources.AlertButton_Ok.ToUpper());
                base.OnAppearing();
                return;
            }

            // A new view model on each appearance means the items reload every time the page is
            // shown, including on return from the detail page.
            viewModel = new ServicesViewModel((ServiceTypes)ServiceTypeId);
            await viewModel.Initialize(ServiceTypeId);

            if (viewModel.ServiceItems.Count > 0)
            {
                // Each row gets 70 units, so 4 items give a height of 280.
                servicesListView.HeightRequest = 70 * viewModel.ServiceItems.Count;
                // An earlier appearance with no items may have hidden the list behind the label.
                servicesListView.IsVisible = true;
                lblNoResults.IsVisible = false;
            }
            else
            {
                servicesListView.IsVisible = false;
                lblNoResults.Text = TextResources.Label_NoResults.ToUpper();
                lblNoResults.IsVisible = true;
            }

            // Bound only after initialization, so the bindings see the loaded items.
            BindingContext = viewModel;
            base.OnAppearing();
        }
    }
}
