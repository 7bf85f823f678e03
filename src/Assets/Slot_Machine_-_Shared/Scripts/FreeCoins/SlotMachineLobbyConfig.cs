using UnityEngine;

// A slot machine as the lobby lists it: its theme id (the "slot machine - <id>" view), name, tags and whether its
// assets are downloaded as a bundle.
public class SlotMachineLobbyConfig : ScriptableObject
{
	public string _id;
	public string _name;
	public bool _Download;
	public bool _forceNoJackpot;
	public ThemeSelectorTags.TagType _TagType;
	public ThemeSelectorTags.TagType _SecondaryTagType;
}
