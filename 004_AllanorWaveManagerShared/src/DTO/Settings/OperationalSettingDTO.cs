/*
 * Holds the operational settings: discovery, polling and data collection switches and timings,
 * SNMP version and credentials, signal unit, LED tracking duration, product protection, telemetry
 * transfer and update timing, and storage depth. A copy constructor fills a new instance from
 * another one by reflection. TimeSpanConverter maps a TimeSpan to and from its default string form
 * for System.Text.Json.
 */
using Allanor.WaveManager.Shared.Enums;
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Shared.DTO.Settings
{
    public class OperationalSettingDTO
    {
        public OperationalSettingDTO()
        {
        }
        /// <summary>
        /// For each public property of the source's runtime type, finds the same-named property on
        /// this instance and assigns the source value to it. The copy is shallow, because values
        /// are assigned directly and not cloned. A null argument throws at the first GetType call.
        /// </summary>
        public OperationalSettingDTO(OperationalSettingDTO operationalSettingDTO)
        {
            PropertyInfo[] sourceProperties = operationalSettingDTO.GetType().GetProperties();

            foreach (PropertyInfo sourceProp in sourceProperties)
            {
                // A source property with no same-named property here gives null and is skipped.
                PropertyInfo targetProp = GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();

                if (targetProp != null && targetProp.GetType().Name == sourceProp.GetType().Name)
                {
                    targetProp.SetValue(this, sourceProp.GetValue(operationalSettingDTO));
                }
            }
        }

        public int Id { get; set; }
        public bool IsDiscoveringProductsEnabled { get; set; }
        public int DiscoveringProductsInterval_S { get; set; }
        public int DiscoveringProductsTimeOut_Ms { get; set; }
        public bool IsPollingProductsEnabled { get; set; }
        public int PollingProductsInterval_S { get; set; }
        public bool IsDataCollectionEnabled { get; set; }
        public int DataCollectionInterval_S { get; set; }

        public bool IsAutoValidationEnabled { get; set; }
        public bool IsSnmpAutoVersionEnabled { get; set; }
        public ESnmpVersion SnmpVersion { get; set; }
        public string SnmpReadCommunity { get; set; }
        public string SnmpWriteCommunity { get; set; }
        public string SnmpUsm { get; set; }

        public ESnmpSecurity SnmpSecurityLevel { get; set; }
        public EAuthenticationAlgorithm SnmpAuthenticationAlgorithm { get; set; }
        public string SnmpAuthenticationPassword { get; set; }
        public EEncryptionAlgorithm SnmpPrivacyAlgorithm { get; set; }
        public string SnmpPrivacyPassword { get; set; }

        public int SnmpTimeOut_Ms { get; set; }
        public int SnmpRetryNumber { get; set; }
        public ESignalUnit SignalUnit { get; set; }
        public int? LEDTrackingDuration_M { get; set; }
        public bool IsProductProtectionEnabled { get; set; }
        public bool IsTelemetryTransferEnabled { get; set; }
        public int TelemetryServerPort { get; set; }
        public int TelemetryTransferFrequency { get; set; }
        public bool IsTelemetrySettingEnabled { get; set; }
        public ETelemetrySettingUpdateMode TelemetrySettingUpdateMode { get; set; }
        /// <summary>
        /// Held as a TimeSpan, the type that TimeSpanConverter below reads and writes as text.
        /// </summary>
        public TimeSpan DelayedTelemetrySettingUpdateTime_Utc { get; set; }
        public int DataStorageDepth_D { get; set; }

    }

    /// <summary>
    /// Serializes a TimeSpan as a time string.
    /// </summary>
    public class TimeSpanConverter : JsonConverter<TimeSpan>
    {
        /// <summary>
        /// Parses the token text with TimeSpan.Parse under the current culture. A non-string token
        /// or unparsable text throws. Example: "02:30:00" reads as two hours thirty minutes.
        /// </summary>
        public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return TimeSpan.Parse(reader.GetString());
        }

        /// <summary>
        /// Writes the constant "c" format, so 2.5 hours becomes "02:30:00", which Read parses back.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
