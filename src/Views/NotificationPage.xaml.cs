/*
 * Shows one stored push notification's title and text, records that the signed-in user viewed it,
 * and lets the user delete it or close the page. The constructor loads the notification by id and
 * clears the app-level "ShowNotification" flag. Both button handlers hand control to the root
 * MainPage, picking the login, home or notifications menu entry from the session state and the
 * fromHomePage value given at construction.
 */
using GaldeRix.Common.Enums;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.PushNotifications;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = GaldeRix.Models.MenuItem;

namespace GaldeRix.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class NotificationPage : ContentPage
  {
    /// <summary>
    /// Resolved on each access; it is null when the app's main page is not a MainPage, and the
    /// navigation calls below would then throw.
    /// </summary>
    private MainPage RootPage => Application.Current.MainPage as MainPage;
    private string NotificationId { get; set; }
    private bool FromHomePage { get; set; }

    public NotificationPage(string notificationId, bool fromHomePage = false)
    {
      InitializeComponent();
      NotificationId = notificationId;
      FromHomePage = fromHomePage;

      // Cleared as soon as the page is built, before the notification lookup succeeds or fails.
      Application.Current.Properties["ShowNotification"] = false;

      // Only authenticated users get the view recorded and the title icon made tappable; anonymous
      // viewers instead lose the navigation bar's back button.
      if(SessionHelper.IsUserAuthenticated())
      {
        PushNotificationRepository.SaveNotificationView(SessionHelper.LoginData.idcliente, notificationId);

        imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(GoToHomePage) });
      }
      else
      {
        NavigationPage.SetHasBackButton(this, false);
      }

      btnDelete.Text = TextResources.ButtonLabel_Delete;
      btnClose.Text = TextResources.ButtonLabel_Close;

      // An empty or whitespace id and an id with no stored notification both end in the same
      // data-unavailable alert. The alert is not awaited, and the labels are then not filled by
      // this code.
      if(!string.IsNullOrWhiteSpace(notificationId))
      {
        var notification = PushNotificationRepository.GetById(notificationId);

        if(notification != null)
        {
          lblTitle.Text = notification.Title;
          lblText.Text = notification.Text;
        }
        else
        {
          Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_DataUnavailable, TextResources.AlertButton_Ok.ToUpper());
        }
      }
      else
      {
        Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_DataUnavailable, TextResources.AlertButton_Ok.ToUpper());
      }
    }

    /// <summary>
    /// Declared async void so it can serve directly as the tap Command's action.
    /// </summary>
    private async void GoToHomePage()
    {
      await this.RootPage.GoToHomePage();
    }

    private async void btnDelete_Clicked(object sender, EventArgs e)
    {
      var confirm = await Application.Current.MainPage.DisplayAlert(TextResources.ConfirmMessage_RemoveNotificationTitle, TextResources.ConfirmMessage_DeleteNotification, TextResources.ConfirmMessage_Yes, TextResources.ConfirmMessage_No);

      // Answering No leaves the page open and does nothing else.
      if(confirm)
      {
        try
        {
          PushNotificationRepository.Remove(NotificationId);
        }
        catch
        {
          await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_DeleteNotification, TextResources.AlertButton_Ok.ToUpper());
        }
        finally
        {
          // This runs after a successful removal and after a failed one once its error alert
          // closes, so a confirmed delete always navigates away.
          if(!SessionHelper.IsUserAuthenticated())
          {
            await this.RootPage.NavigateFromMenu(new MenuItem { ItemType = MenuItemType.Login, ActionType = ActionTypes.Login });
          }
          else if(FromHomePage)
          {
            await this.RootPage.NavigateFromMenu(new MenuItem { ItemType = MenuItemType.Home, ActionType = ActionTypes.Home });
          }
          else
          {
            await this.RootPage.NavigateFromMenu(new MenuItem { ItemType = MenuItemType.Notifications, ActionType = ActionTypes.Notifications });
          }
        }
      }
    }

    /// <summary>
    /// Uses the same three-way choice as the delete path: login when the session has ended, home
    /// when opened from the home page, otherwise the notifications list.
    /// </summary>
    private async void btnClose_Clicked(object sender, EventArgs e)
    {
      if(!SessionHelper.IsUserAuthenticated())
      {
        await this.RootPage.NavigateFromMenu(new MenuItem { ItemType = MenuItemType.Login, ActionType = ActionTypes.Login });
      }
      else if(FromHomePage)
      {
        await this.RootPage.NavigateFromMenu(new MenuItem { ItemType = MenuItemType.Home, ActionType = ActionTypes.Home });
      }
      else
      {
        await this.RootPage.NavigateFromMenu(new MenuItem { ItemType = MenuItemType.Notifications, ActionType = ActionTypes.Notifications });
      }
    }
  }
}
