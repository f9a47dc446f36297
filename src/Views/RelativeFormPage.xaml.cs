/*
 * A Xamarin.Forms page that creates or edits a relative, choosing its mode by whether the
 * constructor received a RelativeItem. The constructor sets up a RelativeViewModel as the binding
 * context. The save handler reads that context back, trims and validates it, asks for
 * confirmation, and then calls ServiceDataProvider to create or update. Delete works only in edit
 * mode. After a confirmed save or delete, the page is popped once the service call ends, whether
 * it succeeded or failed, and any failure shows an error alert first.
 */
using System;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using GaldeRix.ViewModels;
using GaldeRix.Models;
using GaldeRix.Common.Resources;
using GaldeRix.Common.Helpers;
using Acr.UserDialogs;
using Plugin.Connectivity;
using GaldeRix.Services;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RelativeFormPage : ContentPage
    {
        /// <summary>
        /// Bound to the entry fields. In edit mode it starts with the item's first name, last name
        /// and identifier, and the save handler takes its values from here rather than from
        /// Relative.
        /// </summary>
        RelativeViewModel ViewModel;

        /// <summary>
        /// Evaluated on every access; it yields null when the application's main page is not a
        /// MainPage.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Null means create mode. Otherwise it is edit mode, and its Id is the key passed to the
        /// update and delete calls.
        /// </summary>
        RelativeItem Relative { get; set; }

        public RelativeFormPage(RelativeItem relative)
        {
            InitializeComponent();

            Relative = relative;

            tbxFirstName.Placeholder = TextResources.Placeholder_FirstName;
            tbxLastName.Placeholder = TextResources.Placeholder_LastName;
            tbxIdentifier.Placeholder = TextResources.Placeholder_Identifier;

            btnSaveChanges.Text = TextResources.ButtonLabel_SaveChanges;
            btnDelete.Text = TextResources.ButtonLabel_Delete;

            if (Relative != null)
            {
                lblTitle.Text = TextResources.PageTitle_RelativeForm_Edit;
                // The identifier cannot be edited here, so an update resends the identifier that
                // came with the item, trimmed.
                tbxIdentifier.IsEnabled = false;

                ViewModel = new RelativeViewModel()
                {
                    FirstName = Relative.FirstName,
                    LastName = Relative.LastName,
                    Identifier = Relative.Identifier
                };
            }
            else
            {
                lblTitle.Text = TextResources.PageTitle_RelativeForm_Create;
                // Hidden in create mode; btnDelete_Clicked also returns early when Relative is
                // null.
                btnDelete.IsVisible = false;

                ViewModel = new RelativeViewModel();
            }


            BindingContext = ViewModel;


            // Tapping the title icon hands navigation to the root page's GoToHomePage.
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => GoToHomePage()) });
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        async void btnSaveChanges_Clicked(object sender, EventArgs e)
        {
            // Connectivity is checked before validation, so an offline user gets only this alert
            // and no field errors.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());
                return;
            }

            var item = this.BindingContext as RelativeViewModel;

            if (item == null)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
                return;
            }

            var isValid = true;
            // All three error labels are hidden first, so errors from an earlier attempt clear.
            // Each field is then checked on its own, so every failing field shows its message at
            // once.
            lblFirstNameError.IsVisible = false;
            lblLastNameError.IsVisible = false;
            lblIdentifierError.IsVisible = false;
            // The trimmed values are used both for validation and for the service call. A null
            // field stays null, which IsNullOrWhiteSpace treats as empty.
            var firstName = item.FirstName?.Trim();
            var lastName = item.LastName?.Trim();
            var identifier = item.Identifier?.Trim();

            if (string.IsNullOrWhiteSpace(firstName))
            {
                isValid = false;
                lblFirstNameError.Text = TextResources.ErrorLabel_FirstName_Empty;
                lblFirstNameError.IsVisible = true;
            }
            if (string.IsNullOrWhiteSpace(lastName))
            {
                isValid = false;
                lblLastNameError.Text = TextResources.ErrorLabel_LastName_Empty;
                lblLastNameError.IsVisible = true;
            }
            if (string.IsNullOrWhiteSpace(identifier))
            {
                isValid = false;
                lblIdentifierError.Text = TextResources.ErrorLabel_Identifier_Empty;
                lblIdentifierError.IsVisible = true;
            }
            else if (!ValidationHelper.IsValidIdentifier(identifier))
            {
                isValid = false;
                lblIdentifierError.Text = TextResources.ErrorLabel_Identifier_Invalid;
                lblIdentifierError.IsVisible = true;
            }

            if (isValid == false)
            {
                return;
            }

            var confirmMessage = "";

            if (Relative == null)
            {
                // The literal {Identifier} token in the resource text is replaced with the trimmed
                // value. For example, "Add {Identifier}?" with "123" becomes "Add 123?".
                confirmMessage = TextResources.ConfirmMessage_AddRelative.Replace("{Identifier}", identifier);
            }
            else
            {
                confirmMessage = TextResources.ConfirmMessage_EditRelative;
            }

            var answer = await Application.Current.MainPage.DisplayAlert(TextResources.ConfirmMessage_GenericTitle, confirmMessage, TextResources.ConfirmMessage_Yes, TextResources.ConfirmMessage_No);

            if (answer)
            {
                // The loading dialog is disposed at the end of this block, after the finally step
                // has popped the page, so it stays visible through navigation.
                using (var loader = UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
                {
                    try
                    {
                        // A create is tied to the logged-in session's idcliente, while an update
                        // is keyed by the existing item's Id. Both take last name before first
                        // name.
                        if (Relative == null)
                            await ServiceDataProvider.CreateRelative(SessionHelper.LoginData.idcliente, lastName, firstName, identifier);
                        else
                            await ServiceDataProvider.UpdateRelative(Relative.Id, lastName, firstName, identifier);
                    }
                    catch
                    {
                        // Any exception is caught, and the error text is chosen by mode.
                        if (Relative == null)
                            await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_RelativeForm_Create, TextResources.AlertButton_Ok.ToUpper());
                        else
                            await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_RelativeForm_Edit, TextResources.AlertButton_Ok.ToUpper());
                    }
                    finally
                    {
                        // Runs on success and on failure, so a confirmed save always leaves the
                        // form. On failure, the awaited alert in the catch appears before the pop.
                        await Navigation.PopAsync();
                    }
                }
            }
        }

        async void btnDelete_Clicked(object sender, EventArgs e)
        {
            // Create mode has nothing to delete.
            if (Relative == null)
                return;

            var answer = await Application.Current.MainPage.DisplayAlert(TextResources.ConfirmMessage_RemoveRelativeTitle, TextResources.ConfirmMessage_RemoveRelative, TextResources.ConfirmMessage_Yes, TextResources.ConfirmMessage_No);

            if (answer)
            {
                using (var loader = UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
                {
                    try
                    {
                        await ServiceDataProvider.DeleteRelative(Relative.Id);
                    }
                    catch
                    {
                        await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_CouldNotDeleteRelative, TextResources.AlertButton_Ok.ToUpper());
                    }
                    finally
                    {
                        // As with save, the page is popped whether or not the delete succeeded.
                        await Navigation.PopAsync();
                    }
                }
            }
        }
    }
}
