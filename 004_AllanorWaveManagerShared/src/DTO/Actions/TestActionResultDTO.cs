/*
 * Command outcome that also carries a text payload from the test.
 */
namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class TestActionResultDTO: ActionResultDTO
    {
        public string Data { get; set; }

    }
}
