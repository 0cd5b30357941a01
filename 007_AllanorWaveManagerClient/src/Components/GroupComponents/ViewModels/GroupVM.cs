/*
 * Wraps a GroupDTO as a view model. Most properties read and write straight through to the wrapped
 * DTO, and the implicit conversion hands back that same DTO instance. Tree and display state lives
 * only on the view model: expansion, parent, children and product counts. One constructor wraps a
 * given DTO without copying it. The other builds a fresh DTO from another view model's fields,
 * producing an independent copy for editing.
 */
using Allanor.WaveManager.Shared.DTO.Groups;

namespace Allanor.WaveManager.Client.Components.GroupComponents.ViewModels
{
    public class GroupVM
    {
        #region Attributes
        private GroupDTO _model = null!;
        #endregion //Attributes


        #region Object
        /// <summary>
        /// Returns the wrapped instance itself, not a copy, so later edits through the view model
        /// still show up in the returned DTO. A null view model converts to null.
        /// </summary>
        public static implicit operator GroupDTO(GroupVM vm)
        {
            if (vm == null)
                return null!;
            
            return vm._model;
        }
        #endregion // Object
        #region Extended properties
        public bool IsExpanded { get; set; } = true;
        #endregion // Extended properties

        #region Constructors
        public GroupVM(GroupDTO dto)
        {
            _model = dto;
        }

        /// <summary>
        /// Copies only the listed fields. FirmwareName and ReferenceConfigurationTemplateName are
        /// not carried over, and Parent, Childs, the product counts and IsExpanded start at their
        /// defaults.
        /// </summary>
        public GroupVM(GroupVM groupVM)
        {
            _model = new GroupDTO
            {
                Id = groupVM.Id,
                Name = groupVM.Name,
                Description = groupVM.Description,
                CreationDateTime_Utc = groupVM.CreationDateTime_Utc,
                ParentId = groupVM.ParentId,
                FirmwareId = groupVM.FirmwareId,
                ReferenceConfigurationTemplateId = groupVM.ReferenceConfigurationTemplateId,
            };
        }
        #endregion // Constructors

        #region Dto properties
        /// <summary>
        /// Id has no setter, so it can change only through the wrapped DTO.
        /// </summary>
        public int Id
        {
            get { return _model.Id; }
        }

        public int? ParentId
        {
            get { return _model.ParentId; }
            set { _model.ParentId = value; }
        }

        public string Name
        {
            get { return _model.Name; }
            set { _model.Name = value; }
        }

        public string Description
        {
            get { return _model.Description; }
            set { _model.Description = value; }
        }

        public DateTime CreationDateTime_Utc
        {
            get { return _model.CreationDateTime_Utc; }
            set { _model.CreationDateTime_Utc = value; }
        }

        #endregion // Dto properties

        #region Relational properties
        public GroupVM Parent { get; set; } = null!;
        public int ProductCount { get; set; }
        public int PendingProductCount { get; set; }
        public List<GroupVM> Childs { get; set; } = null!;
        /// <summary>
        /// False when Childs is either null or empty.
        /// </summary>
        public bool HasChildren => Childs?.Any() ?? false;
        public int Level
        {
            get
            {
                // Counts steps up the Parent chain. For example, a root with no parent gives -1 +
                // 1 = 0, its child gives 1, and a grandchild gives 2.
                return (Parent?.Level ?? -1) + 1;
            }
        }
        public int? FirmwareId { get => _model.FirmwareId; set => _model.FirmwareId = value; }
        public string? FirmwareName { get => _model.FirmwareName; }
        public int? ReferenceConfigurationTemplateId { get => _model.ReferenceConfigurationTemplateId; set => _model.ReferenceConfigurationTemplateId = value; }
        public string? ReferenceConfigurationTemplateName { get => _model.ReferenceConfigurationTemplateName; }
        #endregion //Relational properties
    }
}
