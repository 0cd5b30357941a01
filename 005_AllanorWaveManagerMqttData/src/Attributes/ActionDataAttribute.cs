/*
 * Attribute that tags an enum member with an EActionDataPolicy; GetActionDataPolicy reads it back
 * and returns Required when a member has none.
 */
using Allanor.WaveManager.MqttData.Enums;

namespace Allanor.WaveManager.MqttData.Attributes
{
    public class ActionDataAttribute : Attribute
    {
        public EActionDataPolicy DataPolicy {  get; set; }

        public ActionDataAttribute(EActionDataPolicy dataPolicy)
        {
            DataPolicy = dataPolicy;
        }
    }
}
