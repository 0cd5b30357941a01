using Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using System;
using System.Collections.Generic;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components.Web;

namespace Allanor.WaveManager.Client.Components.ProductAssociationComponents
{
	/// <summary>
	/// Base for components that link serial numbers to products. Derived classes supply the
	/// component type and the click handler; this class holds the shared form state, error list,
	/// grid and busy flag.
	/// </summary>
	public abstract class BaseProductAssociationComponent : ComponentBase
	{
		#region Injected Services

		[Inject]
		protected IToastService _toastService { get; set; }

		[Inject]
		protected ProductService _productService { get; set; }

		[Inject]
		protected IStringLocalizer<BaseProductAssociationComponent> _localize { get; set; }


		#endregion

		#region Fields

		/// <summary>
		/// Colour values shown for association results; the same three are shared by all derived
		/// components.
		/// </summary>
		protected const string PRODUCT_ASSOCIATION_SUCCESS_COLOR = "green";
		protected const string PRODUCT_ASSOCIATION_WARNING_COLOR = "yellow";
		protected const string PRODUCT_ASSOCIATION_ERROR_COLOR = "red";

		/// <summary>
		/// Selected serial number string to add
		/// </summary>
		protected string _selectedSerialNumber = string.Empty;

		/// <summary>
		/// View Model for Product Association updates
		/// </summary>
		protected ProductAssociationUpdateVM _productAssociationUpdateVM;
		/// <summary>
		/// Edit context for Product Association updates views
		/// </summary>
		protected EditContext _editContext;

		/// <summary>
		/// List of resulting errors from association attempts
		/// </summary>
		protected List<string> _currentAssociationErrors = new List<string>();
		
		/// <summary>
		/// Sorting grid instance utilized to sort displayed product aasociations
		/// </summary>
		protected SortingGrid<ProductAssociationVM> _sortingGrid;

		/// <summary>
		/// Flag to manage race condition occuring when an association is in process
		/// </summary>
		protected bool _isProductAssociationOperationInProgess = false;

		#endregion

		protected override void OnInitialized()
		{
			// Created in OnInitialized rather than at field declaration because the injected
			// localizer is set only after construction, before this method runs.
			_productAssociationUpdateVM = new ProductAssociationUpdateVM(_localize);
			// The edit context has to be built from the instance created on the line above;
			// replacing _productAssociationUpdateVM later without a new EditContext leaves
			// validation and field tracking bound to the old model.
			_editContext = new EditContext(_productAssociationUpdateVM);
		}

		#region Functions

		public abstract Type GetAssociationComponentType();

		public abstract void OnAssociateSerialNumbersClicked();

		#endregion
	}
}
