using AutoMapper;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.Services.Responses;

namespace dmsCloudService
{
    /// <summary>
    /// The maps of the services: database rows and cloud jobs to the responses.
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            CreateMap<Job, JobResponse>();
            CreateMap<Unit, UnitResponse>();
            // a cloud job is "not imported" until the local database says otherwise
            CreateMap<JobShortResponse, ImportJobResponse>()
                .ForMember(c => c.Status, o => o.MapFrom(_ => Services.Enums.ImportStatus.NotImported))
                .ForMember(c => c.LicenseName, o => o.Ignore())
                .ForMember(c => c.LocalJobType, o => o.Ignore());
            CreateMap<ExportJobResponse, ExportJobResponseShort>();
        }
    }
}
