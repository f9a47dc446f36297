namespace GaldeRix.ViewModels
{
    public class CallingDoctorReasonForConsultationViewModel : BaseViewModel
    {
        string reasonForConsultation;
        public string ReasonForConsultation
        {
            get => reasonForConsultation;
            set => SetProperty(ref reasonForConsultation, value);
        }
    }
}
