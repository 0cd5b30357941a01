using System;
using System.Threading.Tasks;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DatabaseServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Database;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// DatabaseBL is the business logic class which handles operations relative to the database
    /// </summary>
    public class DatabaseBL : BaseWmServerBL
    {
        /// <summary>
        /// Stored here but not used by ResetDatabaseAsync.
        /// </summary>
        private readonly IServiceProvider _rootServiceProvider;
        /// <summary>
        /// The database service carries out the reset. This class only converts the request and the
        /// response.
        /// </summary>
        private readonly IDatabaseServiceInterface _databaseServiceInterface;

        /// <summary>
        /// Initializes a new instance of the DatabaseBL class
        /// </summary>
        /// <param name="applicationContext">The application context to use for this instance</param>
        /// <param name="mapper">The object mapper to use for this instance</param>
        /// <param name="logger">The logger to use for this instance</param>
        /// <param name="localize">The string localizer for this instance</param>
        /// <param name="serviceProvider">The service provider to use for this instance</param>
        /// <param name="databaseServiceInterface">The database service interface to use for this instance</param>
        public DatabaseBL(ApplicationContext applicationContext, IMapper mapper, ILogger<DatabaseBL> logger, IStringLocalizer<DatabaseBL> localize, IServiceProvider serviceProvider, IDatabaseServiceInterface databaseServiceInterface) 
            : base(applicationContext, mapper, logger, localize)
        {
            _rootServiceProvider = serviceProvider;
            _databaseServiceInterface = databaseServiceInterface;
        }

        /// <summary>
        /// Reset the database
        /// </summary>
        /// <param name="resetDatabaseRequestDTO">A ResetDatabaseRequestDTO which represent the request to reset the database</param>
        /// <returns>A ResetOperationResponseDTO</returns>
        public async Task<ResetOperationResponseDTO> ResetDatabaseAsync(ResetDatabaseRequestDTO resetDatabaseRequestDTO)
        {
            // Both flags are passed through unchanged, so the database service decides what
            // happens when both are false.
            var response = await _databaseServiceInterface.ResetDatabaseAsync(_applicationContext, new ResetDatabaseInterServiceRequest
            {
                IsResetOperationalDataEnabled = resetDatabaseRequestDTO.IsResetOperationalDataEnabled,
                IsResetBigDataEnabled = resetDatabaseRequestDTO.IsResetBigDataEnabled
            });

            // The service's IsUpdated becomes IsReset. The error message is passed through as it
            // is and may be set even when IsReset is false.
            return new ResetOperationResponseDTO
            {
                IsReset = response.IsUpdated,
                ErrorMessage = response.ErrorMessage
            };
        }
    }
}
