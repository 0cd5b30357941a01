using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Settings
{
    /// <summary>
    /// Command timeout, retry and delayed-update settings. Note the mixed units: Timeout_S is in
    /// seconds while RetryInterval_M is in minutes.
    /// </summary>
    public class CommandSettingDTO
    {
        #region Constructors

        /// <summary>
        /// Needed for deserialization and object initializers, since a copy constructor is also
        /// declared.
        /// </summary>
        public CommandSettingDTO() { }

        /// <summary>
        /// Initializes a new instance of <see cref="CommandSettingDTO"/> class by copying the properties of the
        /// specified <see cref="CommandSettingDTO"/> object.
        /// </summary>
        /// <remarks>Only properties with matching names and compatible types are copied. Properties that
        /// do not exist on both the source and target objects are ignored.</remarks>
        /// <param name="commandSettingDTO">An object of type <see cref="CommandSettingDTO"/> whose property values are copied to the new instance.
        /// Must not be <see langword="null"/>.</param>
        public CommandSettingDTO(CommandSettingDTO commandSettingDTO)
        {
            // Reflection copy driven by the source's runtime properties, matched by name on the
            // target.
            var sourceProperties = commandSettingDTO.GetType().GetProperties();
            foreach (var sourceProp in sourceProperties)
            {
                var targetProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();
                if (targetProp != null && targetProp.GetType().Name == sourceProp.GetType().Name)
                {
                    // Enum and TimeSpan values are value types, so they are copied by value.
                    targetProp.SetValue(this, sourceProp.GetValue(commandSettingDTO));
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Maximum waiting time (pooling duration on state or result) after sending a command to a product via our server. After this timeout, if no response
        /// is received from the command, the latter will be considered in error.
        /// Also used as the validity timeout for a Wi-Fi connection request ticket
        /// </summary>
        public int Timeout_S { get; set; }
        /// <summary>
        /// Product state switch presigned URL validity timeout (seconds)
        /// </summary>
        public int PresignedUrlTimeout_S { get; set; }
        /// <summary>
        /// Number of retries to perform reading state, launching the command, and so on before giving up on a failed command or operation
        /// </summary>
        public int RetryNumber { get; set; }
        /// <summary>
        /// Duration between each retry when a command or an operation fails and a resending is attempted
        /// </summary>
        public int RetryInterval_M { get; set; }
        /// <summary>
        /// Is the status update for temporary product setting enabled in case of dynamical power transmission update ?
        /// </summary>
        public bool IsStatusSettingUpdateEnabled { get; set; }
        /// <summary>
        /// How to ensure that the update has been correctly submitted when the change of a product setting leads to a change of network accessibility
        /// </summary>
        public EStatusSettingUpdateMode StatusSettingUpdateMode { get; set; }
        /// <summary>
        /// In seconds or format of day time (UTC) used until the setting takes effect when it is not possible to observe a
        /// change in the product status notifications (dynamical transmission power settings mostly)
        /// </summary>
        public TimeSpan DelayedStatusSettingUpdateTime_Utc { get; set; }
        /// <summary>
        /// Default led tracking duration in minutes
        /// </summary>
        public int LEDTrackingDuration_M { get; set; }

        #endregion
    }
}
