/*
 * Deep-copies object graphs by reflection, copying arrays element by element and every instance
 * field of classes and structs, including private fields declared on base types. A thread-static
 * table maps each source object to its copy, so shared references stay shared and cycles end
 * instead of recursing forever.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
public static class DeepCloneHelpers
{
	[ThreadStatic]
	private static ConditionalWeakTable<object, object> visited;

	public static T DeepClone<T>(this T obj)
	{
		if (obj == null)
			throw new ArgumentNullException("Object is null");

		// The previous table is saved and restored, so a nested DeepClone on the same thread gets
		// its own table and leaves the outer one intact.
		ConditionalWeakTable<object, object> previous = visited;
		visited = new ConditionalWeakTable<object, object>();
		try
		{
			return (T)CloneProcedure(obj, null);
		}
		finally
		{
			visited = previous;
		}
	}

	private static object CloneProcedure(object obj, Predicate<FieldInfo> fieldFilter)
	{
		if (obj == null)
			return null;

		Type type = obj.GetType();
		if (type.IsPrimitive || type.IsEnum || type == typeof(string))
			return obj;

		object existing;
		if (visited.TryGetValue(obj, out existing))
			return existing;

		if (type.IsArray)
		{
			Array sourceArray = (obj as Array);
			Array destinationArray = (Array)sourceArray.Clone();
			// Registering the copy before its elements are cloned lets an element that points back
			// to this array resolve to the copy.
			visited.Add(obj, destinationArray);
			int[] index = new int[sourceArray.Rank];
			for (int i = 0; i < sourceArray.Length; i++)
			{
				// Turns the flat position i into one index per dimension, last dimension fastest:
				// for a 2 by 3 array, i 4 gives index[1] = 4 % 3 = 1 and rest 1, then index[0] =
				// 1.
				for (int d = sourceArray.Rank - 1, rest = i; d >= 0; rest /= sourceArray.GetLength(d), d--)
					index[d] = rest % sourceArray.GetLength(d);
				destinationArray.SetValue(CloneProcedure(sourceArray.GetValue(index), fieldFilter), index);
			}

			return destinationArray;
		}

		if (type.IsClass || type.IsValueType)
		{
			// Classes need a parameterless constructor here; fields that are null in the source
			// are skipped, keeping whatever the constructor set.
			object newObject = Activator.CreateInstance(obj.GetType());
			visited.Add(obj, newObject);
			// DeclaredOnly combined with walking BaseType picks up the private fields of every
			// base class.
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				foreach (FieldInfo field in fields)
				{
					// DeepClone passes a null filter, so every field is copied.
					if (fieldFilter != null && !fieldFilter(field))
						continue;

					object fieldValue = field.GetValue(obj);
					if (fieldValue == null)
						continue;

					field.SetValue(newObject, CloneProcedure(fieldValue, fieldFilter));
				}
			}

			return newObject;
		}

		throw new ArgumentException("The object is unknown type");
	}
}
