/*
 * Generic create, read, update, delete and reset logic for one table of settings, mapped between
 * MODEL and DTO with AutoMapper and stored through the injected IWmRepository. Every read first
 * calls InitializeDefaultDataIfNeeded, which seeds the defaults of a fresh MODEL when the table is
 * empty, so reads normally see at least one row. Each successful write ends with the subclass hook
 * HandleSettingChanges. Subclasses also supply how an id is read from a model and how a duplicate
 * is detected. Create, update and delete report their outcome in response DTOs instead of
 * throwing.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// BasE business class for wms setting operations 
    /// </summary>
    /// <typeparam name="BL"></typeparam>
    /// <typeparam name="MODEL"></typeparam>
    /// <typeparam name="DTO"></typeparam>
    public abstract class BaseSettingBL<BL, MODEL, DTO> : BaseWmServerBL
        where BL: class
        where MODEL : class, ISettingModel<MODEL> ,new ()
        where DTO : class
    
    {
        protected readonly IWmRepository _repository;

        public BaseSettingBL(ApplicationContext applicationContext, IMapper mapper, ILogger<BL> logger, IStringLocalizer<BL> localize, IWmRepository repository)
           : base(applicationContext,mapper,logger, localize)
        {
            _repository = repository;
        }

        #region Get Settings
        public IEnumerable<DTO> GetAllSettingDTOs()
        {
            InitializeDefaultDataIfNeeded();
            // Seeding runs before the query, so an empty table returns the default rows rather
            // than an empty list; mapping is deferred until the result is enumerated.
            return _repository.GetAll<MODEL>().Select(setting => _mapper.Map<DTO>(setting));
        }

        public DTO GetFilteredSettingDTO(Expression<Func<MODEL, bool>> exp)
        {
            InitializeDefaultDataIfNeeded();
            // SingleOrDefault gives null when nothing matches and throws when two or more rows
            // match; that throw is not caught here.
            MODEL setting = _repository.Where(exp).SingleOrDefault();
            return _mapper.Map<DTO>(setting);  
        }

        public DTO GetCurrentSettingDTO()
        {
            // Seeding first makes the table non-empty, so Last has an element; it throws only if
            // the default insert failed and was logged.
            InitializeDefaultDataIfNeeded();
            // the last added is the current setting 
            MODEL lastSetting = _repository.GetAll<MODEL>().Last();
            return _mapper.Map<DTO>(lastSetting);
        }



        #endregion

        #region Create settings
        /// <summary>
        /// Virtual so a subclass can replace the whole create flow; the base flow is map, check for
        /// a duplicate, insert, notify, then read the id from the inserted entity.
        /// </summary>
        public virtual CreateOperationResponseDTO CreateSetting(DTO settingDTO)
        {
            CreateOperationResponseDTO responseDTO = new CreateOperationResponseDTO();
            try
            {
                MODEL newSetting = _mapper.Map<MODEL>(settingDTO);

                // A duplicate is reported as a localized error with IsCreated false, and nothing
                // is inserted or notified.
                if (!IsSettingAlreadyExit(newSetting))
                {
                    MODEL setting = _repository.Insert(newSetting);
                    HandleSettingChanges(); // after creating new setting we handle the setting changes
                    // The id is read from the entity returned by Insert, not from the mapped
                    // input.
                    responseDTO.ItemId = GetSettingId(setting).ToString();
                    responseDTO.IsCreated = true;
                }
                else
                {
                    responseDTO.IsCreated = false;
                    responseDTO.ErrorMessage = _localize["This setting already exists. Please update it."];
                }
            }
            catch (Exception e)
            {
                // The catch covers mapping, insert and HandleSettingChanges alike, so a throw from
                // any of them gives IsCreated false with the exception text.
                responseDTO.IsCreated = false;
                responseDTO.ErrorMessage = e.Message;
                _logger.LogError("Error during creating setting, error : " + e.Message + " context " + _applicationContext.AssociatedClientId);
            }

            return responseDTO;
        }
        #endregion

        #region Update settings
        public UpdateOperationResponseDTO UpdateSetting(DTO settingDTO)
        {
            UpdateOperationResponseDTO responseDTO = new UpdateOperationResponseDTO();
            try
            {
                MODEL newSetting = _mapper.Map<MODEL>(settingDTO);
                // No duplicate or existence check runs before the update; the mapped DTO is passed
                // to the repository as is.
                _repository.Update<MODEL>(newSetting);
                HandleSettingChanges(); // after updating the setting we handle the setting changes
                responseDTO.IsUpdated = true;
            }
            catch (Exception e)
            {
                responseDTO.IsUpdated = false;
                responseDTO.ErrorMessage = e.Message;
                _logger.LogError("Error during updating setting, error : " + e.Message + " context " + _applicationContext.AssociatedClientId);
            }
            return responseDTO;
        }
        #endregion

        #region Delete settings
        /// <summary>
        /// Delete setting from databse by filter
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        public DeleteOperationResponseDTO DeleteFilteredSetting(Expression<Func<MODEL, bool>> exp)
        {
            MODEL setting = _repository.Where(exp).SingleOrDefault();
            // When the filter matches nothing, the method returns a localized not-found response
            // and notifies no one.
            if (setting != null)
            {
                DeleteOperationResponseDTO responseDTO = DeleteSetting(setting);
                // Change handling runs only after a successful delete, never after a failed one.
                if (responseDTO.IsDeleted)
                {
                    HandleSettingChanges();
                }
                return responseDTO;
            }
            return new DeleteOperationResponseDTO { IsDeleted = false, ErrorMessage = _localize["Setting not found!"] };
        }

        /// <summary>
        /// Delete setting from databse
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private DeleteOperationResponseDTO DeleteSetting(MODEL setting)
        {
            DeleteOperationResponseDTO responseDTO = new DeleteOperationResponseDTO();
            try
            {
                // The id is read before Delete so the response still carries it after the row is
                // gone.
                int settingId = GetSettingId(setting);
                responseDTO.ItemId = settingId.ToString();
                _repository.Delete(setting);
                responseDTO.IsDeleted = true;
            }
            catch (Exception e)
            {
                responseDTO.IsDeleted = false;
                responseDTO.ErrorMessage = e.Message;
                _logger.LogError("Error during deleting setting, error : " + e.Message + " context " + _applicationContext.AssociatedClientId);
            }
            return responseDTO;
        }

        /// <summary>
        /// Delete all settings from databse
        /// </summary>
        /// <returns></returns>
        public DeleteMultipleOperationResponseDTO DeleteAllSettings()
        {
            DeleteMultipleOperationResponseDTO multipleDeleteResponse = new DeleteMultipleOperationResponseDTO();
            // ToArray runs every DeleteSetting here, before the seeding check; a lazy Select would
            // postpone the deletes until the responses were enumerated. DeleteSetting does not
            // notify, so one call below covers the batch.
            multipleDeleteResponse.DeleteOperationResponses = _repository.GetAll<MODEL>().Select(setting => DeleteSetting(setting)).ToArray();
            // Remark : we have to initialiaze default data if all settings has been removed from database
            InitializeDefaultDataIfNeeded();
            // If the table ended up empty, seeding has already inserted defaults and notified
            // once, so in that case change handling runs twice.
            HandleSettingChanges();
            return multipleDeleteResponse;
        }
        #endregion

        #region Reset settings
        /// <summary>
        /// Reset all settings
        /// </summary>
        /// <returns></returns>
        public ResetOperationResponseDTO ResetSettings()
        {
            ResetOperationResponseDTO resetResponse = new ResetOperationResponseDTO();
            DeleteMultipleOperationResponseDTO multipleDeleteResponse = DeleteAllSettings();

            // All over an empty array is true, and the null check also yields true; for example
            // three responses with one IsDeleted false give IsReset false.
            resetResponse.IsReset = multipleDeleteResponse.DeleteOperationResponses?.All(response => response.IsDeleted) ?? true;
            return resetResponse;
        }
        #endregion


        #region Settings protected methods
        internal MODEL GetCurrentSetting()
        {
            // Seeds first, like the public getters, and returns the model itself instead of a DTO.
            InitializeDefaultDataIfNeeded();
            return _repository.GetAll<MODEL>().Last();
        }

        #region Settings abstract methods
        /// <summary>
        /// handle setting changes
        /// notify services on the setting has been updated 
        /// </summary>
        public abstract void HandleSettingChanges();

        /// <summary>
        ///  Get the setting id
        ///  This particular method should change according to the setting object
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public abstract int GetSettingId(MODEL setting);

        /// <summary>
        /// Check if the setting is already exist in database
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        protected abstract bool IsSettingAlreadyExit(MODEL setting);
        #endregion
        #endregion

        #region Settings private methods
        /// <summary>
        /// Initialize default data 
        /// </summary>
        private void InitializeDefaultDataIfNeeded()
        {
            // if there is no setting then we create new default one
            var settings = _repository.GetAll<MODEL>();
            // Seeding happens only when no row exists at all; one remaining row of any kind
            // prevents it.
            if (!settings.Any())
            {
                try
                {
                    // The new() constraint allows this empty instance, used only to obtain its
                    // default rows.
                    MODEL setting = new MODEL();
                    _repository.InsertRange(setting.GetDefaultValues());
                    HandleSettingChanges();
                }
                catch (Exception e)
                {
                    // Failures are logged and swallowed, so the calling read continues and may see
                    // an empty table.
                    _logger.LogError("Error during initialzing default data, error : " + e.Message + " context " + _applicationContext.AssociatedClientId);
                }
            }
        }
        #endregion

    }
}
