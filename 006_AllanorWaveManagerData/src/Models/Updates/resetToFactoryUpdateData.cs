/*
 * Payload type with no members: a factory reset update carries no parameters.
 */
namespace Allanor.WaveManager.Data.Models.Updates;
public class ResetToFactoryUpdateData
{

}
