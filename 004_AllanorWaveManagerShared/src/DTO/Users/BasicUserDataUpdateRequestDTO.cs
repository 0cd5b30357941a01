/*
 * Carries a user's own profile edit: names, phone and company, checked only by data annotations,
 * with no username, role or validity end.
 */
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class BasicUserDataUpdateRequestDTO
    {
        [RegularExpression("^[\\p{L}][\\p{L} \\-']{0,49}$", ErrorMessage = "Please enter a valid first name")]
        public string FirstName { get; set; }
        [RegularExpression("^[\\p{L}][\\p{L} \\-']{0,49}$", ErrorMessage = "Please enter a valid last name")]
        public string LastName { get; set; }
        private string? _phoneNumber;
        [Phone(ErrorMessage = "Please enter a valid phone number")]
        public string? PhoneNumber { get => _phoneNumber; set => _phoneNumber = (value == "") ? null : value; }
        [RegularExpression("^[\\p{L}][\\p{L} \\-']{0,49}$", ErrorMessage = "Please enter a valid company name")]
        public string CompanyName { get; set; }
    }
}
