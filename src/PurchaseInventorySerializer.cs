using System;
using ProtoBuf;
using ProtoBuf.Meta;
using ProtoBuf.Serializers;

/// <summary>
/// The model that reads and writes Inventory.bin. It knows PurchaseInventory only, and hands on
/// the serializer that protobuf-net's runtime model builds from its [ProtoMember] attributes.
/// </summary>
public class PurchaseInventorySerializer : TypeModel
{
	protected override ISerializer<T> GetSerializer<T>()
	{
		if (typeof(T) != typeof(PurchaseInventory))
		{
			return null;
		}

		// A reader over no bytes is the public way to ask another model for its serializer.
		using (ProtoReader.State state = ProtoReader.State.Create(ReadOnlyMemory<byte>.Empty, RuntimeTypeModel.Default))
		{
			return state.GetSerializer<T>();
		}
	}
}
