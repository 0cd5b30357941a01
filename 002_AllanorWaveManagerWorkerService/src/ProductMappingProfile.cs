/*
 * Registers AutoMapper maps from data models to their DTOs, with GNSS status mapped both ways and
 * the product NTP server names mapped explicitly.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using AutoMapper;

public class ProductMappingProfile : Profile
{
	public ProductMappingProfile()
	{
		CreateMap<LicenseStatus, LicenseStatusDTO>();
		CreateMap<GnssStatus, GnssStatusDTO>();
        CreateMap<GnssStatusDTO, GnssStatus>();
		CreateMap<ProductLicense, ProductLicenseDTO>();
		// DeductStates runs on the source object before its members are copied, so the DTO carries
		// whatever that call changes.
		CreateMap<ProductStatus, ProductStatusDTO>()
            .BeforeMap((productStatus, productStatusDTO) => productStatus.DeductStates());

        CreateMap<Product, ProductDTO>()
            .ForMember(productDTO => productDTO.NTPServerNames,
                opt => opt.MapFrom(product => product.NTPServerNames));

    }
}
