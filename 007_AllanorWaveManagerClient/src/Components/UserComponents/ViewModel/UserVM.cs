using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.Users;

namespace Allanor.WaveManager.Client.Components.UserComponents.ViewModel
{
    /// <summary>
    /// User's ViewModel 
    /// </summary>
    public class UserVM : IIsSelectable
    {
        //The useful User DTO
        private UserDTO _model;

        /// <summary>
        /// Constructor for a user VM
        /// </summary>
        /// <param name="dTO">User to display</param>
        public UserVM(UserDTO dTO)
        {
            // The DTO is held by reference and every property reads it live, so changes made to
            // the DTO later show up in the grid row.
            _model = dTO;
        }

        /// <summary>
        /// Obtains if a user is selected
        /// </summary>
        [SortingGrid("State", IsVisible = false)]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Component user name to display
        /// </summary>
        [SortingGrid("Username")]
        public string UserName
        {
            get
            {
                return _model.UserName;
            }
        }
        /// <summary>
        /// Component first name to display
        /// </summary>
        [SortingGrid("First Name", ClassThead = "d-none d-lg-table-cell")]
        public string FirstName
        {
            get
            {
                return _model.FirstName;
            }
        }
        /// <summary>
        /// Component last name to display
        /// </summary>
        [SortingGrid("Last Name", ClassThead = "d-none d-lg-table-cell")]
        public string LastName
        {
            get
            {
                return _model.LastName;
            }
        }
        /// <summary>
        /// Component phone number to display
        /// </summary>
        [SortingGrid("Phone Number", ClassThead = "d-none d-lg-table-cell")]
        public string PhoneNumber
        {
            get
            {
                return _model.PhoneNumber;
            }
        }
        /// <summary>
        /// Component company name to display
        /// </summary>
        [SortingGrid("Company Name", ClassThead = "d-none d-lg-table-cell")]
        public string CompanyName
        {
            get
            {
                return _model.CompanyName;
            }
        }

        /// <summary>
        /// Component role to display
        /// </summary>
        [SortingGrid("Role")]
        public string Role
        {
            get
            {
                return _model.Role;
            }
        }

        /// <summary>
        /// Component IsLocked to display
        /// </summary>
        [SortingGrid("Lockout")]
        public bool IsLocked
        {
            get
            {
                return _model.IsLocked;
            }
        }

        /// <summary>
        /// Component IsValid to display
        /// </summary>
        [SortingGrid("Validity")]
        public bool IsValid
        {
            get
            {
                return _model.IsValid;
            }
        }

        /// <summary>
        /// Obtain the user for action buttons
        /// </summary>
        [SortingGrid("Actions", AllowSort = false)]
        public UserDTO Model
        {
            // Exposed so the action column can pass the whole DTO to its buttons; sorting is
            // turned off because a DTO has no natural order.
            get
            {
                return _model;
            }
        }

        /// <summary>
        /// Model ID
        /// </summary>
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId
        {
            // The user name serves as the row identifier, so it is expected to be unique across
            // the listed users.
            get
            {
                return _model.UserName;
            }
        }
    }
}
