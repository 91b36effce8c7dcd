using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// The contents of Inventory.bin: the int and string values of PurchaseInventorySave.
/// </summary>
[ProtoContract]
public class PurchaseInventory
{
	[ProtoMember(1)]
	public Dictionary<string, int> intValues;

	[ProtoMember(2)]
	public Dictionary<string, string> stringValues;

	public PurchaseInventory()
	{
		intValues = new Dictionary<string, int>();
		stringValues = new Dictionary<string, string>();
	}
}
