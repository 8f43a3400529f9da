using codDepartNameT.Domain;
using codDepartNameT.Domain.DTOs;
using AutoMapper;

namespace codDepartNameT.Interface.AutoMapperProfile
{
    public class codDepartNameProfile : Profile
    {
        protected override void Configure()
        {
            Mapper.CreateMap<codDepartName, codDepartNameDTO>();
            Mapper.CreateMap<codDepartNameDTO, codDepartName>();
        }
    }
}
