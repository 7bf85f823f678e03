/*
 * Asset that counts plays for each sound name already in its list, and keeps a "name count" text
 * in step for the inspector. CleanNonZero removes every entry that has been played at least once.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AudioPlayerStats : ScriptableObject
{
    [System.Serializable]
    public class Entry
    {
        public string _stats;
        public string _sound;
        public int _numPlayed;

        public Entry(string s)
        {
            _sound = s;
            // _numPlayed is still 0 here, so a new entry reads "name 0".
            _stats = s + " " + _numPlayed;
        }
    }

    public List<Entry> _list = new List<Entry>();

    public void TrackSound(string sound)
    {
        // Only the first entry with a matching name is counted, and names not in the list are
        // ignored.
        Entry entry = _list.Find(e => e._sound == sound);
        if (entry == null)
            return;

        entry._numPlayed++;
        entry._stats = entry._sound + " " + entry._numPlayed;
    }

    public void CleanNonZero()
    {
        _list.RemoveAll(e => e._numPlayed != 0);
    }
}
