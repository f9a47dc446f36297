namespace GaldeRix.ViewModels
{
    public class RelativeViewModel : BaseViewModel
    {
        string firstName;
        public string FirstName
        {
            get => firstName;
            set => SetProperty(ref firstName, value);
        }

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
