namespace Allanor.WaveManager.Shared.DTO.Settings
{
    /// <summary>
    /// Timing for configuration requests, reachability, inactivity, status collection and transfer,
    /// and data retention. Units follow the _S, _M and _D suffixes.
    /// </summary>
    public class CollectSettingDTO
    {
        #region Constructors

        /// <summary>
        /// Needed for deserialization and object initializers, since a copy constructor is also
        /// declared.
        /// </summary>
        public CollectSettingDTO() { }

        /// <summary>
        /// Initializes a new instance of <see cref="CollectSettingDTO"/> class by copying the properties of the
        /// specified <see cref="CollectSettingDTO"/> object.
        /// </summary>
        /// <remarks>Only properties with matching names and compatible types are copied. Properties that
        /// do not exist on both the source and target objects are ignored.</remarks>
        /// <param name="collectSettingDTO">An object of type <see cref="CollectSettingDTO"/> whose property values are copied to the new instance.
        /// Must not be <see langword="null"/>.</param>
        public CollectSettingDTO(CollectSettingDTO collectSettingDTO)
        {
            // Reflection copy driven by the source's runtime properties, matched by name on the
            // target.
            var sourceProperties = collectSettingDTO.GetType().GetProperties();
            foreach (var sourceProp in sourceProperties)
            {
                var targetProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();
                if (targetProp != null && targetProp.GetType().Name == sourceProp.GetType().Name)
                {
                    // Values are copied as-is. This class holds only ints, so the copy is
                    // independent of the source.
                    targetProp.SetValue(this, sourceProp.GetValue(collectSettingDTO));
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
        /// Frequency at which the configuration will be regularly requested from WAVE devices (seconds)
        /// </summary>
        public int ProductConfigurationDataRequestInterval_S { get; set; }
        /// <summary>
        /// Delay without receiving a response from the WAVE product before considering it unreachable (e.g., ping).
        /// After this delay the product is considered unreachable and a new discovery will be performed on it (seconds)
        /// </summary>
        public int ProductUnreachabilityTimeout_S { get; set; }
        /// <summary>
        /// Product timeout (stop of status transfer [inactivity mode]) when it is no longer accessible from the server. The WAVE product will return to autonomous mode (minutes)
        /// </summary>
        public int ProductInactivityTimeout_M { get; set; }
        /// <summary>
        /// Defines the frequency at which a WAVE product will collect its statuses (seconds)
        /// </summary>
        public int ProductStatusCollectionInterval_S { get; set; }
        /// <summary>
        /// Frequency at which a WAVE product will transmit its statuses to the server (seconds)
        /// </summary>
        public int ProductStatusTransferInterval_S { get; set; }
        /// <summary>
        /// Maximum storage time for statuses sent by WAVE devices (days). Default 90 days
        /// </summary>
        public int DataStorageDepth_D { get; set; }

        #endregion

    }
}
