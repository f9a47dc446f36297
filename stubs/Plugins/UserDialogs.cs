// Stand-in for Acr.UserDialogs: the loading dialog, shown on the device while it is up.
using System;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>The title of the loading dialog that is up, or null.</summary>
        public string LoadingTitle { get; private set; }

        public IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            if (show)
            {
                LoadingTitle = title ?? string.Empty;
                Console.WriteLine("[loading] " + LoadingTitle);
            }

            return new LoadingDialog(this);
        }

        class LoadingDialog : IDisposable
        {
            readonly UserDialogs owner;

            public LoadingDialog(UserDialogs owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                owner.LoadingTitle = null;
            }
        }
    }
}
