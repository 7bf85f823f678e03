/*
 * Snapshots every writable static field of the game's two assemblies when the test module loads,
 * and Restore writes those values back before each start. Collections are copied both when
 * snapshotted and when restored, so changes made during one run never reach the stored values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

// The game keeps its state in static fields; each start in the test process begins from their first values.
static class GameStatics
{
	static readonly List<KeyValuePair<FieldInfo, object>> _initial = new List<KeyValuePair<FieldInfo, object>>();

	[ModuleInitializer]
	internal static void Take()
	{
		foreach (Type type in typeof(Brain).Assembly.GetTypes().Concat(typeof(Pushwoosh).Assembly.GetTypes()))
		{
			// Skipped: open generic types (their fields cannot be read without type arguments),
			// compiler-generated types, and types whose static constructor lacks BeforeFieldInit.
			if (type.IsGenericTypeDefinition || type.IsDefined(typeof(CompilerGeneratedAttribute), false)
				|| (type.TypeInitializer != null && (type.Attributes & TypeAttributes.BeforeFieldInit) == 0))
			{
				continue;
			}
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Constants and readonly fields cannot be set back, so only writable fields are
				// recorded.
				if (!field.IsLiteral && !field.IsInitOnly)
				{
					_initial.Add(new KeyValuePair<FieldInfo, object>(field, Copy(field.GetValue(null))));
				}
			}
		}
	}

	internal static void Restore()
	{
		foreach (KeyValuePair<FieldInfo, object> initial in _initial)
		{
			initial.Key.SetValue(null, Copy(initial.Value));
		}
	}

	// collections are given back as new ones with their first items; other values as they were
	static object Copy(object value)
	{
		// Arrays and collections without a parameterless constructor fall through and keep the
		// same instance.
		if (value is ICollection && !(value is Array) && value.GetType().GetConstructor(Type.EmptyTypes) != null)
		{
			object copy = Activator.CreateInstance(value.GetType());
			foreach (object item in (IEnumerable)value)
			{
				// Dictionary entries enumerate as KeyValuePair, so {"x": 1} is re-added as
				// Add("x", 1).
				if (item != null && item.GetType().IsGenericType && item.GetType().GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
				{
					((IDictionary)copy).Add(item.GetType().GetProperty("Key").GetValue(item), item.GetType().GetProperty("Value").GetValue(item));
				}
				else
				{
					value.GetType().GetMethod("Add").Invoke(copy, new[] { item });
				}
			}
			return copy;
		}
		return value;
	}
}
