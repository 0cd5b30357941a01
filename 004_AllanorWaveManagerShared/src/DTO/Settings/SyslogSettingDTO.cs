/*
 * Holds syslog settings: server switch and port, severity, lines per page and storage depth. It
 * also has a reflection-based copy constructor.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Shared.DTO.Settings
{
    public class SyslogSettingDTO
    {
        public SyslogSettingDTO()
        {
        }
        /// <summary>
        /// Copies each same-named public property from the source by reflection. Values are
        /// assigned as they are, so the copy is shallow, and a null source throws.
        /// </summary>
        public SyslogSettingDTO(SyslogSettingDTO syslogSettingDTO)
        {
            PropertyInfo[] sourceProperties = syslogSettingDTO.GetType().GetProperties();

            foreach (PropertyInfo sourceProp in sourceProperties)
            {
                PropertyInfo targetProp = GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();

                if (targetProp != null && targetProp.GetType().Name == sourceProp.GetType().Name)
                {
                    targetProp.SetValue(this, sourceProp.GetValue(syslogSettingDTO));
                }
            }
        }

        public int Id { get; set; }

        public bool IsSyslogServerEnabled { get; set; }
        public int SyslogServerPort { get; set; }
        public ESyslogSeverity SyslogSeverity { get; set; }
        public int SyslogLinesPerPageNumber { get; set; }
        public int SyslogStorageDepth_D { get; set; }

    }
}
