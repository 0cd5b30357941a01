/*
 * Abstract base that holds the client context, logger, localizer and mapper shared by every
 * business logic class and sets them once in its constructor.
 */
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.BigDataArchives;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;


namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Base business class for wveManager service
    /// </summary>
    public abstract class BaseWmServerBL : IWmServerBL
    {
        /// <summary>
        /// Client context
        /// </summary>
        protected readonly ApplicationContext _applicationContext;
        /// <summary>
        /// Logger
        /// </summary>
        protected readonly ILogger _logger;

        /// <summary>
        /// Localizer
        /// </summary>
        protected readonly IStringLocalizer _localize;

        /// <summary>
        /// Mapper
        /// </summary>
        protected readonly IMapper _mapper;

        /// <summary>
        /// Derived classes pass a typed logger and localizer, which are stored here through their
        /// non-generic interfaces.
        /// </summary>
        public BaseWmServerBL(ApplicationContext applicationContext, IMapper mapper, ILogger logger, IStringLocalizer localizer)
        {
            _applicationContext = applicationContext;
            _logger = logger;
            _localize = localizer;
            _mapper = mapper;
        }
    }
}
