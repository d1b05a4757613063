/*
 * Registers AutoMapper maps in both directions between an entity type and its edit and query DTO
 * types, with a custom naming convention for destination members.
 */
using AutoMapper;

namespace  Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 自动映射单元
    /// </summary>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TEditDTO"></typeparam>
    /// <typeparam name="TQueryDTO"></typeparam>
    public class AutoMapperProfile<TSource, TEditDTO, TQueryDTO> : Profile
    {
        public AutoMapperProfile()
        {
            this.DestinationMemberNamingConvention = new AutoMapperTool.MyConvention();
            CreateMap<TSource, TEditDTO>();
            CreateMap<TSource, TQueryDTO>();
            CreateMap<TEditDTO,TSource>();
            CreateMap<TQueryDTO, TSource>();
        }
    }
}
