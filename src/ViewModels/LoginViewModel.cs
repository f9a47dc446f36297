namespace GaldeRix.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        string lastName;
        public string LastName
        {
            get => lastName;
            set => SetProperty(ref lastName, value);
        }

        string identifier;
        public string Identifier
        {
            get => identifier;
            set => SetProperty(ref identifier, value);
        }
    }
}
