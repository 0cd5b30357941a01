/*
 * Adapts bandwidth packet and bandwidth speed record series DTOs to the IRecordSerieVM and
 * IRecordVM shapes the chart traces consume. Each series constructor copies the DTO's identity and
 * colour fields and wraps every record in the matching record view model. The two series types
 * differ only in which TraceConstants bounds they use for the y-axis range. The parameterless
 * constructors serve GetDefaultSerie and GetTransitionSerie, which build series through object
 * initializers and leave the wrapped DTO unset.
 */
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

public class BandwidthPacketsRecordSerieVM : IRecordSerieVM {

	private ProductItemRecordSerieDTO _model = null!;

	public BandwidthPacketsRecordSerieVM() {
	}

	public BandwidthPacketsRecordSerieVM(ProductItemRecordSerieDTO dto) {
		_model = dto;

		ProductId = _model.ProductId;
		ProductItemId = _model.ProductItemId;
		ProductItemType = _model.ProductItemType;
		// ToList<IRecordVM> yields the interface-typed list that Datas needs, rather than a list
		// of the concrete record type.
		Datas = _model.Datas.Select(record => { return new BandwidthPacketsRecordVM(record); }).ToList<IRecordVM>();
		ChartColor = _model.ChartColor;
		IsDataAggregated = _model.IsDataAggregated;
	}

	public List<IRecordVM> Datas { get; set; } = null!;
	public string ProductId { get; set; } = null!;
	public int ProductItemId { get; set; }
	public EProductItemType ProductItemType { get; set; }
	public string ChartColor { get; set; } = null!;
	public bool IsDataAggregated { get; set; }

	/// <summary>
	/// Returns an empty placeholder series with only Datas set, so ProductId and ChartColor stay
	/// null and IsDataAggregated stays false.
	/// </summary>
	public IRecordSerieVM GetDefaultSerie() {
		return new BandwidthPacketsRecordSerieVM { Datas = new List<IRecordVM>() };
	}

	/// <summary>
	/// Builds a two-point series from this series' last record to toRecordVM, keeping product
	/// identity and deriving its colour by appending "70". Datas must hold at least one record,
	/// since Last() throws on an empty list. IsDataAggregated is not carried over and stays false.
	/// </summary>
	public IRecordSerieVM GetTransitionSerie(IRecordVM toRecordVM) {
		return new BandwidthPacketsRecordSerieVM {
			ProductId = ProductId,
			ProductItemId = ProductItemId,
			ProductItemType = ProductItemType,
			ChartColor = $"{ChartColor}70",
			Datas = [Datas.Last(), toRecordVM]
		};
	}

	/// <summary>
	/// Nullable Min and Max skip nulls and return null when no record has a value, so an empty or
	/// all-null series falls back to the packet constants. Example: values 10 and 30 give a spread
	/// of 20. If the packet padding constant is at least 20, padding is 20, so the range runs from
	/// -10 (raised to the minimum constant) to 50.
	/// </summary>
	public (decimal min, decimal max) GetOffsetMinimumMaximumValues() {
		var minimumDataValue = Datas.Where(r => r.Value != null).Select(r => r.Value).Min() ?? TraceConstants.MINIMUM_BANDWIDTH_PACKETS_VALUE;

		var maximumDataValue = Datas.Where(r => r.Value != null).Select(r => r.Value).Max() ?? TraceConstants.MAXIMUM_BANDWIDTH_PACKETS_VALUE;

		// When every value is equal, the spread is zero, so the data-volume padding constant is
		// used instead, still capped by the packet padding. This stops the axis collapsing to a
		// single line.
		var paddingDataValue = Math.Min(
			maximumDataValue != minimumDataValue
				? maximumDataValue - minimumDataValue
				: TraceConstants.PADDING_DATA_VOLUME_VALUE,
			TraceConstants.PADDING_BANDWIDTH_PACKETS_VALUE
		);

		var offsetMinimumValue = Math.Max(minimumDataValue - paddingDataValue, TraceConstants.MINIMUM_BANDWIDTH_PACKETS_VALUE);
		var offsetMaximumValue = maximumDataValue + paddingDataValue;

		return (offsetMinimumValue, offsetMaximumValue);
	}
}

public class BandwidthPacketsRecordVM(ProductItemRecordDTO dto) : IRecordVM {

	private ProductItemRecordDTO _model = dto;

	public DateTime DateTime_Utc {
		get => _model.DateTime_Utc;
	}

	public string SerieIdentifier {
		get => _model.SerieIdentifier;
	}

	public string SerieChartColor {
		get => _model.SerieChartColor;
	}

	/// <summary>
	/// Null stays null so missing samples remain gaps; only present values are converted to
	/// decimal.
	/// </summary>
	public decimal? Value {
		get => _model.Value.HasValue ? (decimal)_model.Value : null;
	}
}

public class BandwidthSpeedRecordSerieVM : IRecordSerieVM {

	private ProductItemRecordSerieDTO _model = null!;

	public BandwidthSpeedRecordSerieVM() {
	}

	public BandwidthSpeedRecordSerieVM(ProductItemRecordSerieDTO dto) {
		_model = dto;

		ProductId = _model.ProductId;
		ProductItemId = _model.ProductItemId;
		ProductItemType = _model.ProductItemType;
		Datas = _model.Datas.Select(record => { return new BandwidthSpeedRecordVM(record); }).ToList<IRecordVM>();
		ChartColor = _model.ChartColor;
		IsDataAggregated = _model.IsDataAggregated;
	}

	public List<IRecordVM> Datas { get; set; } = null!;
	public string ProductId { get; set; } = null!;
	public int ProductItemId { get; set; }
	public EProductItemType ProductItemType { get; set; }
	public string ChartColor { get; set; } = null!;
	public bool IsDataAggregated { get; set; }

	public IRecordSerieVM GetDefaultSerie() {
		return new BandwidthSpeedRecordSerieVM { Datas = new List<IRecordVM>() };
	}

	public IRecordSerieVM GetTransitionSerie(IRecordVM toRecordVM) {
		return new BandwidthSpeedRecordSerieVM {
			ProductId = ProductId,
			ProductItemId = ProductItemId,
			ProductItemType = ProductItemType,
			ChartColor = $"{ChartColor}70",
			Datas = [Datas.Last(), toRecordVM]
		};
	}

	/// <summary>
	/// Uses the same padding scheme as the packet series, with the speed minimum, maximum and
	/// padding constants as fallbacks and caps.
	/// </summary>
	public (decimal min, decimal max) GetOffsetMinimumMaximumValues() {
		var minimumDataValue = Datas.Where(r => r.Value != null).Select(r => r.Value).Min() ?? TraceConstants.MINIMUM_BANDWIDTH_SPEED_VALUE;
		var maximumDataValue = Datas.Where(r => r.Value != null).Select(r => r.Value).Max() ?? TraceConstants.MAXIMUM_BANDWIDTH_SPEED_VALUE;

		var paddingDataValue = Math.Min(
			maximumDataValue != minimumDataValue
				? maximumDataValue - minimumDataValue
				: TraceConstants.PADDING_DATA_VOLUME_VALUE,
			TraceConstants.PADDING_BANDWIDTH_SPEED_VALUE
		);

		var offsetMinimumValue = Math.Max(minimumDataValue - paddingDataValue, TraceConstants.MINIMUM_BANDWIDTH_SPEED_VALUE);
		var offsetMaximumValue = maximumDataValue + paddingDataValue;

		return (offsetMinimumValue, offsetMaximumValue);
	}
}

public class BandwidthSpeedRecordVM(ProductItemRecordDTO dto) : IRecordVM {

	private ProductItemRecordDTO _model = dto;

	public DateTime DateTime_Utc {
		get => _model.DateTime_Utc;
	}

	public string SerieIdentifier {
		get => _model.SerieIdentifier;
	}

	public string SerieChartColor {
		get => _model.SerieChartColor;
	}

	public decimal? Value {
		get => _model.Value.HasValue ? (decimal)_model.Value : null;
	}
}
