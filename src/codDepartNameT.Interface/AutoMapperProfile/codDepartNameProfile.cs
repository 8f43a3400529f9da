/*
 * Registers AutoMapper maps in both directions between codDepartName and codDepartNameDTO.
 */
using AutoMapper;

using codDepartNameT.Domain;
using codDepartNameT.Domain.DTOs;

namespace codDepartNameT.Interface.AutoMapperProfile
{
    public class codDepartNameProfile : Profile
    {
        public codDepartNameProfile()
        {
            // Each direction needs its own CreateMap call.
            CreateMap<codDepartName, codDepartNameDTO>();
            CreateMap<codDepartNameDTO, codDepartName>();
        }
    }
}
