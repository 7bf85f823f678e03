/*
 * Unity field attribute carrying no data; a property drawer can detect it.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
	public EnumFlagsAttribute()
	{
	}
}
