namespace Allanor.WaveManager.Shared.DTO.Settings
{
    /// <summary>
    /// Display settings for printing and indicator colors. The copy constructor lets an edited copy
    /// be changed without touching the source instance.
    /// </summary>
    public class ClientSettingDTO
    {
        #region Constructors

        /// <summary>
        /// Needed for deserialization and object initializers, since a copy constructor is also
        /// declared.
        /// </summary>
        public ClientSettingDTO() { }

        /// <summary>
        /// Initializes a new instance of <see cref="ClientSettingDTO"/> class by copying the properties of the
        /// specified <see cref="ClientSettingDTO"/> object.
        /// </summary>
        /// <remarks>Only properties with matching names and compatible types are copied. Properties that
        /// do not exist on both the source and target objects are ignored.</remarks>
        /// <param name="clientSettingDTO">An object of type <see cref="ClientSettingDTO"/> whose property values are copied to the new instance.
        /// Must not be <see langword="null"/>.</param>
        public ClientSettingDTO(ClientSettingDTO clientSettingDTO)
        {
            // The source's runtime type drives the copy, so a derived source may expose properties
            // that are matched by name only.
            var sourceProperties = clientSettingDTO.GetType().GetProperties();
            foreach (var sourceProp in sourceProperties)
            {
                // Target properties are looked up by name on every iteration. With no match, the
                // property is skipped.
                var targetProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();
                if (targetProp != null && targetProp.GetType().Name == sourceProp.GetType().Name)
                {
                    // Values are assigned as-is, so reference values such as strings end up shared
                    // between source and copy.
                    targetProp.SetValue(this, sourceProp.GetValue(clientSettingDTO));
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Settings unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Printing summary table - header
        /// </summary>
        public string? Header { get; set; }
        /// <summary>
        /// Printing summary table - footer
        /// </summary>
        public string? Footer { get; set; }
        /// <summary>
        /// Printing summary table - watermark
        /// </summary>
        public string? Watermark { get; set; }
        /// <summary>
        /// Include header on each printing page ?
        /// </summary>
        public bool IsHeaderIncludedOnEachPage { get; set; }
        /// <summary>
        /// Indicator color for a WAVE when radio network connection is established
        /// Default #B4FFA7 color in light mode
        /// </summary>
        public string OnlineColor { get; set; }
        /// <summary>
        /// Indicator color for a WAVE when it has not communicated with the server for a defined period of time (see product unreachability timeout option)
        /// Default #ED9D9F color in light mode
        /// </summary>
        public string UnreachableColor { get; set; }
        /// <summary>
        /// Indicator color for a WAVE that is not communicating with the server
        /// Default #E0E0E0 color in light mode
        /// </summary>
        public string WaitingForConnectionColor { get; set; }
        /// <summary>
        /// Indicator color for a valid value or system state (example: antennas test status)
        /// Default #B4FFA7 color in light mode
        /// </summary>
        public string ValidColor { get; set; }
        /// <summary>
        /// Default #FFE47B color in light mode
        /// </summary>
        public string ConfiguredColor { get; set; }
        /// <summary>
        /// Indicator color for a warning value or system state (example: cellular signal, external sensor threshold, etc.)
        /// Default #FF9900 color in light mode
        /// </summary>
        public string WarningColor { get; set; }
        /// <summary>
        /// Low threshold value (%) used for GNSS signal coloring
        /// </summary>
        public int LowThresholdValue { get; set; }
        /// <summary>
        /// High threshold value (%) used for GNSS signal coloring
        /// </summary>
        public int HighThresholdValue { get; set; }
        /// <summary>
        /// CSS color used when GNSS signal percentage is below LowThresholdValue
        /// </summary>
        public string LowThresholdColor { get; set; }
        /// <summary>
        /// CSS color used when GNSS signal percentage is between LowThresholdValue and HighThresholdValue
        /// </summary>
        public string HighThresholdColor { get; set; }

        #endregion
    }
}
