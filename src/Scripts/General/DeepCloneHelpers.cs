using System;
using System.Reflection;
public static class DeepCloneHelpers
{
	public static T DeepClone<T>(this T obj)
	{
		if (obj == null)
			throw new ArgumentNullException("Object is null");

		return (T)CloneProcedure(obj, null);
	}

	private static object CloneProcedure(object obj, Predicate<FieldInfo> fieldFilter)
	{
		if (obj == null)
			return null;

		Type type = obj.GetType();
		if (type.IsPrimitive || type.IsEnum || type == typeof(string))
			return obj;

		if (type.IsArray)
		{
			Type typeInArray = Type.GetType(type.FullName.Replace("[]", string.Empty));
			Array sourceArray = (obj as Array);
			Array destinationArray = Array.CreateInstance(typeInArray, sourceArray.Length);
			for (int i = 0; i < sourceArray.Length; i++)
			{
				destinationArray.SetValue(CloneProcedure(sourceArray.GetValue(i), fieldFilter), i);
			}

			return destinationArray;
		}

		if (type.IsClass || type.IsValueType)
		{
			object newObject = Activator.CreateInstance(obj.GetType());
			FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			foreach (FieldInfo field in fields)
			{
				if (fieldFilter != null && !fieldFilter(field))
					continue;

				object fieldValue = field.GetValue(obj);
				if (fieldValue == null)
					continue;

				field.SetValue(newObject, CloneProcedure(fieldValue, fieldFilter));
			}

			return newObject;
		}

		throw new ArgumentException("The object is unknown type");
	}
}
