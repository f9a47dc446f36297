using GaldeRix.Common.Helpers;
using GaldeRix.Common.PushNotifications;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationListPage : ContentPage
    {
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// The logged-in member's notifications, newest first, each with its read mark.
        /// </summary>
        public NotificationListPage()
        {
            InitializeComponent();

            lblTitle.Text = TextResources.NotificationList_Title.ToUpper();

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(GoToHomePage) });
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        async void NotificationsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as PushNotificationItem;
            if (item == null)
                return;

            await Navigation.PushAsync(new NotificationPage(item.Id));

            notificationsListView.SelectedItem = null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                long userId = SessionHelper.LoginData.idcliente;
                List<PushNotification> notifications = PushNotificationRepository.GetPushNotificationsByUser(userId) ?? new List<PushNotification>();

                List<PushNotificationItem> items = notifications.OrderByDescending(x => x.Timestamp).Select(x => new PushNotificationItem
                {
                    Id = x.Id,
                    Title = x.Title,
                    Text = x.Text,
                    WasReadByUser = PushNotificationHelper.UserHasReadNotification(userId, x.Id)
                }).ToList();

                notificationsListView.ItemsSource = items;
                notificationsListView.IsVisible = items.Count > 0;
                lblNoResults.Text = TextResources.Label_NoResults.ToUpper();
                lblNoResults.IsVisible = items.Count == 0;
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
            }
        }
    }
}
