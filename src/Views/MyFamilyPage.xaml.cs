/*
 * Code-behind for a page that lists the user's relatives. Each time the page appears, it builds a
 * new view model under a loading dialog and binds the view model's Relatives list to the
 * collection view. Tapping the title icon goes to the home page through the app's main page. The
 * add button opens an empty relative form unless three relatives are already loaded, and selecting
 * a relative opens the form for that item.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GaldeRix.ViewModels;
using GaldeRix.Models;
using Acr.UserDialogs;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyFamilyPage : ContentPage
    {
        /// <summary>
        /// Replaced on every OnAppearing and null before the page first appears, so until then the
        /// add button skips the limit check.
        /// </summary>
        MyFamilyViewModel ViewModel;

        /// <summary>
        /// Cast with as, so this is null when the app's main page is some other type.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        // Constructor
        public MyFamilyPage()
        {
            InitializeComponent();

            btnAddRelative.Text = Common.Resources.TextResources.ButtonLabel_AddRelative;

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { GoToHomePage(); })
            });
        }

        // Go to Home page (TitleIcon clicked)
        async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }


        // AddRelative button clicked
        async void btnAddRelative_Clicked(object sender, EventArgs e)
        {
            // The limit of three is written here and again as the value put into the message
            // placeholder.
            if ((ViewModel != null) && (ViewModel.Relatives.Count >= 3))
            {
                await Application.Current.MainPage.DisplayAlert(
                    Common.Resources.TextResources.AlertTitle_Message.ToUpper(),
                    Common.Resources.TextResources.ErrorMessage_MaxRelativesCountReached.Replace("{MaxRelativesAllowed}", 3.ToString()),
                    Common.Resources.TextResources.AlertButton_Ok.ToUpper());
            }
            else
            {
                // Navigate to RelativeFormPage
                await Navigation.PushAsync(new RelativeFormPage(null));
            }
        }

        // Relatives CollectionView item selected
        async void cvRelatives_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RelativeItem item = e.CurrentSelection.FirstOrDefault() as RelativeItem;

            // Clearing SelectedItem after navigation raises this handler again with an empty
            // selection, and this return ends that second call.
            if (item == null)
                return;

            // Navigate to RelativeFormPage
            await Navigation.PushAsync(new RelativeFormPage(item));

            // Set SelectedItem to null
            ((CollectionView)sender).SelectedItem = null;
        }


        // Viewmodel initialize
        protected async override void OnAppearing()
        {
            // The loading dialog closes when the using block ends, after Initialize finishes and
            // the list is bound.
            using (var dialog = Acr.UserDialogs.UserDialogs.Instance.Loading(Common.Resources.TextResources.UserDialog_LoadingMessage))
            {
                ViewModel = new MyFamilyViewModel();

                await ViewModel.Initialize();
                cvRelatives.ItemsSource = ViewModel.Relatives;
            }
        }
    }
}
