/*
 * Keeps the mapped list of all units in memory and reloads it from the repository when it is
 * missing or older than MaxAge. The lock makes the check, the reload and the copy one step, so
 * concurrent callers cause at most one reload. Each caller gets its own copy of the list.
 */
using AutoMapper;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Services.Responses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace dmsCloudService.Caches
{
    /// <summary>
    /// The units of the database (every job's units, once per connection), read again when older
    /// than half a minute.
    /// </summary>
    public class UnitsCache
    {
        private static readonly TimeSpan MaxAge = TimeSpan.FromSeconds(30);
        private readonly IUnitRepository unitRepository;
        private readonly IMapper mapper;
        private readonly object sync = new object();
        private List<UnitResponse> units;
        private DateTime readAt;

        public UnitsCache(IUnitRepository unitRepository, IMapper mapper)
        {
            this.unitRepository = unitRepository;
            this.mapper = mapper;
        }

        public IEnumerable<UnitResponse> GetUnits()
        {
            lock (sync)
            {
                // The comparison is strict. After a read at 0 s, a call at 30 s uses the cache and
                // a call at 31 s reloads. If the reload throws, readAt is unchanged and the next
                // call tries again.
                if (units == null || DateTime.UtcNow - readAt > MaxAge)
                {
                    units = mapper.Map<List<UnitResponse>>(unitRepository.GetAllUnits().GetAwaiter().GetResult());
                    readAt = DateTime.UtcNow;
                }
                return units.ToList();
            }
        }
    }
}
