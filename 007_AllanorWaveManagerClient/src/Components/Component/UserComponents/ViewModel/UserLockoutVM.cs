/*
 * Wraps a user DTO as a lockout row. It exposes the DTO's fields read-only and adds a selection
 * flag that starts true and a result text that starts empty.
 */
using Allanor.WaveManager.Shared.DTO.Users;

namespace Allanor.WaveManager.Client.Components.Component.UserComponents.ViewModel
{
	public class UserLockoutVM
	{
		private UserDTO _model;
		public bool IsSelected { get; set; } = true;
		public string Result { get; set; } = string.Empty;

		public UserLockoutVM(UserDTO dTO)
		{
			_model = dTO;
		}

		public string UserName => _model.UserName;
		public string FirstName => _model.FirstName;
		public string LastName => _model.LastName;
		public string PhoneNumber => _model.PhoneNumber;
		public string CompanyName => _model.CompanyName;

		public string Role => _model.Role;

		public bool IsLocked => _model.IsLocked;

		public bool IsValid => _model.IsValid;
	}
}
