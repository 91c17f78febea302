/*
 * A set whose elements are the keys of a map supplied by the caller, with each element added
 * through add stored under Boolean TRUE. Size, membership, iteration, removal and clearing all go
 * straight to that map, so changes made through the map show in the set and the reverse.
 * Serialization passes the object to a Java-style writer and reader.
 */
using System;

using global::java.io;
using global::java.util;
namespace com.adobe.eacp.connectors.cqconnector;

[System.Serializable]
public class MapBackedSet : AbstractSet, Serializable.__Interface, System.Runtime.Serialization.ISerializable
{
	private const long serialVersionUID = -8347878570391674042L;
	protected internal Map map;

	public MapBackedSet(Map map)
	  : base()
	{
		this.map = map;
	}

	public MapBackedSet(Map map, Collection c)
	  : base()
	{
		// The map must be assigned before addAll, which adds each element of c through add.
		this.map = map;
		this.addAll(c);
	}

	public override int size()
	{
		return this.map.size();
	}

	public override bool contains(object o)
	{
		return this.map.containsKey(o);
	}

	public override Iterator iterator()
	{
		return this.map.keySet().iterator();
	}

	public override bool add(object o)
	{
		// put returns the previous value, so adding an element already present returns false.
		return map.put(o, java.lang.Boolean.TRUE) == null;
	}

	public override bool remove(object o)
	{
		return this.map.remove(o) != null;
	}

	public override void clear()
	{
		this.map.clear();
	}

	[System.Security.SecurityCritical]
	protected virtual void GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
	{
		ikvm.@internal.Serialization.writeObject(this, info);
	}

	void System.Runtime.Serialization.ISerializable.GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
	{
		this.GetObjectData(info, context);
	}

	protected MapBackedSet(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
	{
		ikvm.@internal.Serialization.readObject(this, info);
	}
}
