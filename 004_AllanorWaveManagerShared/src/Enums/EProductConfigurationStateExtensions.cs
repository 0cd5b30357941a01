/*
 * Reduces a combined EProductConfigurationState value to the one set member with the highest
 * numeric value.
 */
namespace Allanor.WaveManager.Shared.Enums
{
    public static class EProductConfigurationStateExtensions
    {
        public static EProductConfigurationState GetMainConfigurationState(this EProductConfigurationState currentValue)
        {
            EProductConfigurationState returnedValue = EProductConfigurationState.None;
            foreach (EProductConfigurationState state in Enum.GetValues(typeof(EProductConfigurationState)))
            {
                // A member is kept only if it is set and outranks the current pick, so flags worth
                // 1 and 4 give 4, and an empty value returns None.
                if (currentValue.HasFlag(state))
                {
                    if ((int)state > (int)returnedValue)
                    {
                        returnedValue = state;
                    }
                }
            }
            return returnedValue;
        }
    }
}
