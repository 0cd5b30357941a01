using System;
using System.ComponentModel.DataAnnotations.Schema;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models;
/// <summary>
/// Représente une entrée dans le journal des opérations de Wave Manager.
/// </summary>

[Table("Wmlog")]
public class Wmlog : BaseBigDataModel
{
	public ELogType Type { get; set; }
	public string Description { get; set; }
	public ELogItem Item { get; set; }
	public DateTime CreationDateTime_Utc { get; set; }

	#region Foreign keys

	public string ProductId { get; set; }
	public string UserName { get; set; }

	#endregion
}
