using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using System.Collections.Generic;

namespace GaldeRix.ViewModels
{
    /// <summary>
    /// The three wellness services, one row each.
    /// </summary>
    public class BienestarSelectServicePageViewModel : BaseViewModel
    {
        public BienestarSelectServicePageViewModel(string title)
        {
            Title = title;
        }

        public List<BienestarServiceItem> Items { get; private set; } = new List<BienestarServiceItem>();

        public void Initialize()
        {
            Items = new List<BienestarServiceItem>
            {
                new BienestarServiceItem { Type = (int)BienestarServiceType.Nutrition, Name = TextResources.Label_Nutrition },
                new BienestarServiceItem { Type = (int)BienestarServiceType.Psychology, Name = TextResources.Label_Psychology },
                new BienestarServiceItem { Type = (int)BienestarServiceType.PersonalTrainer, Name = TextResources.Label_PersonalTrainer }
            };
        }
    }

    /// <summary>
    /// The text of one wellness service, set inside the page's HTML template.
    /// </summary>
    public class BienestarServiceDetailPageViewModel : BaseViewModel
    {
        readonly BienestarServiceType serviceType;

        public BienestarServiceDetailPageViewModel(BienestarServiceType serviceType)
        {
            this.serviceType = serviceType;
        }

        public string HtmlSource { get; private set; }

        public void Initialize()
        {
            string content;

            switch (serviceType)
            {
                case BienestarServiceType.Nutrition:
                    content = TextResources.HtmlContent_BienestarServiceType_Nutrition;
                    break;
                case BienestarServiceType.Psychology:
                    content = TextResources.HtmlContent_BienestarServiceType_Psychology;
                    break;
                default:
                    content = TextResources.HtmlContent_BienestarServiceType_PersonalTrainer;
                    break;
            }

            HtmlSource = TextResources.HtmlTemplate_BienestarServiceDetailPage.Replace("{Content}", content);
        }
    }
}
