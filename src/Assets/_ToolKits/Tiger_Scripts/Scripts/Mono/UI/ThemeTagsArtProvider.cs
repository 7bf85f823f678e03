using UnityEngine;
using System.Collections.Generic;

// The art of the lobby tile tags (locked, needs keys, new, ...), looked up by tag type.
public class ThemeTagsArtProvider : MonoBehaviour
{
	public static ThemeTagsArtProvider instance;

	public List<ThemeSelectorTags.ThemeSelectorTagArt> _tags = new List<ThemeSelectorTags.ThemeSelectorTagArt>();

	void Awake()
	{
		instance = this;
	}

	public ThemeSelectorTags.ThemeSelectorTagArt GetTag(ThemeSelectorTags.TagType tagType)
	{
		return _tags.Find(t => t._tagType == tagType);
	}
}
