using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;
using GaldeRix.Common.SharedTypes;
using GaldeRix.Models;
using GaldeRix.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GaldeRix.ViewModels
{
    /// <summary>
    /// The items of one service section.
    /// </summary>
    public class ServicesViewModel : BaseViewModel
    {
        public ServicesViewModel(ServiceTypes serviceType)
        {
        }

        public List<ServiceItem> ServiceItems { get; private set; } = new List<ServiceItem>();

        public async Task Initialize(int serviceTypeId)
        {
            List<ServiceItemData> items = await ServiceDataProvider.GetServiceItems(serviceTypeId);

            ServiceItems = (items ?? new List<ServiceItemData>())
                .Select(x => new ServiceItem { Id = x.idsubmenutexto, Name = x.submenutexto }).ToList();
        }
    }

    /// <summary>
    /// The text of one service item, inside the details HTML template.
    /// </summary>
    public class ServiceDetailViewModel : BaseViewModel
    {
        public ServiceDetailViewModel(string title)
        {
            Title = title;
        }

        public string HtmlContent { get; private set; }

        public async Task Initialize(int serviceId)
        {
            ServiceDetailData detail = await ServiceDataProvider.GetServiceDetail(serviceId);

            HtmlContent = detail == null ? null : TextResources.Details_HtmlTemplate.Replace("{Content}", detail.detalle);
        }
    }

    /// <summary>
    /// The catalog types, shown as coloured tiles.
    /// </summary>
    public class CatalogsViewModel : BaseViewModel
    {
        static readonly string[] TileColors = { "#8B0000", "#C62828" };

        public List<Catalog> Catalogs { get; private set; } = new List<Catalog>();

        public async Task Initialize()
        {
            List<CatalogData> catalogs = await ServiceDataProvider.GetCatalogTypes() ?? new List<CatalogData>();

            Catalogs = catalogs.Select((x, i) => new Catalog
            {
                Id = x.idmenu,
                Name = x.menu,
                HasSubmenu = x.tienesubmenu == 1,
                BackgroundColor = TileColors[i % TileColors.Length]
            }).ToList();
        }
    }

    /// <summary>
    /// A catalog's details inside the details HTML template, and its filters led by "all".
    /// </summary>
    public class CatalogDetailViewModel : BaseViewModel
    {
        public CatalogDetailViewModel(string title)
        {
            Title = title;
        }

        public string HtmlContent { get; private set; }

        public List<Filter> Filters { get; private set; }

        public async Task Initialize(int? catalogTypeId, int? catalogItemId)
        {
            await Update(catalogTypeId, catalogItemId, null);

            List<FilterData> filters = await ServiceDataProvider.GetFilters(catalogTypeId, catalogItemId) ?? new List<FilterData>();

            Filters = filters.Select(x => new Filter { Id = x.idfiltro, Text = x.filtro }).ToList();

            if (Filters.Count > 0)
                Filters.Insert(0, new Filter { Id = 0, Text = TextResources.Filters_All });
        }

        public async Task Update(int? catalogTypeId, int? catalogItemId, int? filterId)
        {
            List<CatalogDetailData> details = await ServiceDataProvider.GetCatalogDetails(catalogTypeId, catalogItemId, filterId) ?? new List<CatalogDetailData>();

            HtmlContent = TextResources.Details_HtmlTemplate.Replace("{Content}", string.Concat(details.Select(x => x.detalle)));
        }
    }
}
