/*
 * Reduces a combined EDeploymentOperation value to the one set member with the highest numeric
 * value.
 */
namespace Allanor.WaveManager.Shared.Enums
{
    public static class EDeploymentOperationExtensions
    {
        public static EDeploymentOperation GetMainDeploymentOperation(this EDeploymentOperation currentValue)
        {
            EDeploymentOperation returnedValue = EDeploymentOperation.None;
            foreach (EDeploymentOperation operation in Enum.GetValues(typeof(EDeploymentOperation)))
            {
                // HasFlag is true for a zero-valued member on any input, but the strict
                // greater-than keeps the larger pick. With members worth 2 and 8 set, the result
                // is 8; with nothing set, it stays None.
                if (currentValue.HasFlag(operation))
                {
                    if ((int)operation > (int)returnedValue)
                    {
                        returnedValue = operation;
                    }
                }
            }
            return returnedValue;
        }
    }
}
