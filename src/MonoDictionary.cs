using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary that the inspector can edit. The inspector's reader does not store the generic
/// arguments, so each use is a [Serializable] subclass with concrete types (see CSharpTypes.cs).
/// </summary>
[Serializable]
public class MonoDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
	public MonoDictionary()
	{
	}

	/// <summary>
	/// Copies every pair, so changing the copy leaves other as it was.
	/// </summary>
	public MonoDictionary(MonoDictionary<TKey, TValue> other) : base(other)
	{
	}
}
