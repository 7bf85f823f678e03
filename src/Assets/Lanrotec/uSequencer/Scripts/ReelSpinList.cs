using UnityEngine;
using System.Collections.Generic;

// this is the main container and master of all our  spins in addition to ones added from the master list (util.Random at start for example)
[System.Serializable]
public class ReelSpinList : MonoBehaviour {
	
	// ------------------------ SETUP ------------------------ //
	
	// all the lists that are slaves of me (master)
	public List<ReelSpinList> 	_slaveLists;		
	// MY master is....
	public ReelSpinList 		_masterList;		
	// the cool list that people look at to make lists
	[HideInInspector]
	public List<ReelSpinListEntry> _actualList;		
	[Header("Da Chamber (Lock and load)")]
	// our chamber to insert items into the list
	public ReelSpinSequence		_chamber;	

	// ------------------------ CLASSES ------------------------ //

	[System.Serializable]
	public class ReelSpinListEntry 
	{
		[HideInInspector]
		public bool 				_ourCustomSpin;		// flag if this is a custom spin (not one in the masterlist)
		
		public ReelSpinSequence 	_sequence;					// the actual sequence
		public ReelSpinSequence 	_sequenceLink;				// a link to the actual sequence, to double check
		[HideInInspector]
		public bool 				_enabled = true;			// is this enabled for random
		
		public ReelSpinListEntry(ReelSpinSequence sequence, bool ourCustomSpin, ReelSpinListEntry masterLink = null) 
		{
			_sequence		= sequence;
			_ourCustomSpin	= ourCustomSpin;
			// link enabled flag to master
			if( masterLink != null){
				// The enabled flag is copied once here. Afterwards only EnableItem and
				// CheckMasterListAndSequenceLinks keep it in line with the master.
				_enabled = masterLink._enabled;
			}
			// extra check
			_sequenceLink	= _sequence;
		}
		
		public bool IsEnabled() 
		{
			return _enabled;
		}
	}

	// ------------------------ MASTER LIST METHODS ------------------------ //

	// if I am the master list and have slave lists check if something is missing or out of whack
	public void CheckMasterListAndSequenceLinks() 
	{
		if( _actualList != null && _actualList.Count > 0 ){
			for( int i=0; i < _actualList.Count; i++ ){

				// sequence is missing, something is very wrong, delete it 
				if( _actualList[i] == null || _actualList[i]._sequence == null ){
					_actualList.RemoveAt(i);
					// Step back after RemoveAt so the entry that shifted into slot i is not
					// skipped.
					i--; continue;
				}

				// this is definitely wrong, do not change sequences without this script or things will get out of wack, but fix it just in case
				if( _actualList[i]._sequenceLink != _actualList[i]._sequence ){
					Debug.LogError("Warning! Sequence link is not the same as sequence! Do not change sequences without using the chamber!!!");
					_actualList[i]._sequenceLink = _actualList[i]._sequence;
				}

				// if not our custom spin, then make sure we have a master to check
				if( _actualList[i]._ourCustomSpin == false ){

					if( _masterList == null || _masterList._actualList == null ){
						Debug.LogError("SOMETHING VERY WRONG! WE HAVE SPINS FROM A MASTER LIST BUT NO MASTER!");
						// This return also skips the second pass below, so no master entries are
						// added while the master is missing.
						return;
					}

					// delete items not in the master list (additions who's master lists have been deleted, makes an error on startup)
					List<ReelSpinListEntry> masterList = _masterList._actualList;
					bool foundMatch = false;
					for( int j=0; j < masterList.Count; j++ ) {
						// Entries are matched across lists by sequence name, not by reference, so
						// names must stay unique. The enabled flag is refreshed from the master on
						// every check.
						if( masterList[j] != null && masterList[j]._sequence != null && masterList[j]._sequence.name == _actualList[i]._sequence.name ){
							// copy enabled flag from master
							_actualList[i]._enabled = masterList[j]._enabled;
							foundMatch = true;
							break;
						}
					}
					// if not found match, delete entry, it means the original object that was added to a spin was deleted
					if( foundMatch == false ){
						Debug.LogError("Deleting a spin that does not exist in the master. Name: " + _actualList[i]._sequence.name );
						_actualList.RemoveAt(i);
						i--; continue;
					}

				}


			}
		}

		// check the master's list for new entries that's not in 'my' list, if so, add to 'my' list at smart default position
		if( _masterList != null && _masterList._actualList != null && _masterList._actualList.Count > 0 ){
			
			List<ReelSpinListEntry> masterList = _masterList._actualList;
			
			// for all items in the master list
			for( int i=0, c=masterList.Count; i < c; i++ ){

				ReelSpinListEntry m_entry = masterList[i];

				// check to see if we have a spin in my actual list that has the same name, if so continue
				bool neadToAdd = false;
				for( int j=0, nj=_actualList.Count; j < nj; j++ ){
					// Despite its name, true here means this master name is already in my list, so
					// nothing is added.
					if( _actualList[j]._sequence.name == m_entry._sequence.name ){
						neadToAdd = true;
						break;
					}
				}

				// ok none found, so finally we need to add it
				if( neadToAdd == false ){
					// index to insert it (default end)
					int insertAt = -1;
					// check my list, if theres a spin in my list that follows it, insert it before that
					for( int rs=i+1; rs < c; rs++ ){
						string smallerName = masterList[rs]._sequence.name;
						for( int j=0; j < _actualList.Count; j++ ){
							if( _actualList[j]._sequence.name == smallerName ){
								insertAt = j;
								break;
							}
						}
						// if found, break
						if( insertAt != -1 ){
							break;
						}
					}
					// if none found, insert at end
					if( insertAt == -1 ){
						insertAt = _actualList.Count;
					}

					_actualList.Insert(insertAt, new ReelSpinListEntry(m_entry._sequence, false, m_entry) );
				}
			}
		}
	}

	bool SafetyCheckChamber() {

		// no sequence? just return
		if( _chamber == null || _chamber.name.Contains("None") ){
			Debug.LogError("No object in the chamber!");
			return false;
		}
		
		// safety stop
		if( _actualList != null && _actualList.Count > 0 ){
			for( int i=0; i < _actualList.Count; i++ ){
				// Rejecting a duplicate name keeps the by-name lookups in the swap, delete and
				// enable methods unambiguous.
				if( _actualList[i]._sequence.name == _chamber.name ){
					Debug.LogError("Sequence in chamber is the same name as a sequence already in the list! " + _chamber.name);
					return false;
				}
			}
		}

		return true;
	}

	public void InsertAt(int index, bool above) 
	{
		if( !SafetyCheckChamber() ){ return; }

		ReelSpinListEntry newentry = new ReelSpinListEntry(_chamber, true);
		ReelSpinListEntry listentry = _actualList[index];
		string name = _actualList[index]._sequence.name;

		// insert above or below
		_actualList.Insert(above == true ? index : index+1, newentry );
		
		// if an actual element, add a copy to all other lists (all ie, totally, fully, everyone's, masters and slaves)
		if( listentry._ourCustomSpin ){
			// go through all slave lists
			for( int i=0; i < _slaveLists.Count; i++ ){
				// get the slave list
				List<ReelSpinListEntry> lists = _slaveLists[i]._actualList;
				// for each entry, look for the duplicate, order is same
				for( int j=0; j < lists.Count; j++ ){
					if( lists[j]._sequence.name == name ){
						// insert at the right place
						lists.Insert(above == true ? j : j+1, new ReelSpinListEntry(_chamber, false, newentry ));
						break;
					}
				}
			}

		}
		// empty chamber for the next sequence
		_chamber = null;
	}

	public void InsertAtEnd() 
	{
		if( !SafetyCheckChamber() ){ return; }

		ReelSpinListEntry newentry = new ReelSpinListEntry(_chamber, true);

		// insert at end
		_actualList.Add(newentry);
		
		// insert a copy at the end of all slave lists
		for( int i=0; i < _slaveLists.Count; i++ ){
			_slaveLists[i]._actualList.Add(new ReelSpinListEntry(_chamber, false, newentry ));
		}
		
		// empty chamber for the next sequence
		_chamber = null;
	}

	public void ClearList() 
	{
		// Only this list is reset. Slave lists keep their entries.
		_actualList = new List<ReelSpinListEntry>();
	}

	public void AddMasterList()
	{
		if( _actualList == null ){
			_actualList = new List<ReelSpinListEntry>();
		}

		List<ReelSpinListEntry> masterList = _masterList._actualList;
		for( int i=0; i < masterList.Count; i++ ){
			// go through all  of my entries to see if there's any matches
			bool matchFound = false;
			for( int j=0; j < _actualList.Count; j++ ) {
				// A custom spin with the same name as a master entry does not count as a match.
				if( _actualList[j]._ourCustomSpin == false && _actualList[j]._sequence.name == masterList[i]._sequence.name ){
					matchFound = true;
					break;
				}
			}

			// if no match found, add it
			if( matchFound == false ){
				_actualList.Add(new ReelSpinListEntry(masterList[i]._sequence, false, masterList[i]));
			}
		}
	}

	// ------------------------ SLAVE LIST METHODS ------------------------ //

	// swaps all my slave list elements
	private void SwapSlaveListElements(string name1, string name2) 
	{
		if( _slaveLists != null && _slaveLists.Count > 0 ){
			// this is actually a MASTER list, so update the slave lists
			for( int i=0; i < _slaveLists.Count; i++ ){
				_slaveLists[i].SwapActualListElements(name1, name2);
			}
		}
	}

	// delete all my slave list elements
	private void DeleteSlaveListElement(string name) 
	{
		// as a master list, delete the element by name from each slave list
		for( int i=0; i < _slaveLists.Count; i++ ){
			_slaveLists[i].Delete(name);
		}
	}

	// ------------------------ SHARED METHODS ------------------------ //

	public void EnableItem(int index, bool enable) 
	{
		_actualList[index]._enabled = enable;
		// sync enabled flag across to other lists if an actual element
		if( _actualList[index]._ourCustomSpin ){
			
			if( _slaveLists != null && _slaveLists.Count > 0 ){
				// for each slave list
				for( int i=0; i < _slaveLists.Count; i++ ){
					// get the slave list
					List<ReelSpinListEntry> slaves = _slaveLists[i]._actualList;
					// for each entry, look for the duplicate, order is same
					for( int j=0; j < slaves.Count; j++ ){
						if( slaves[j]._sequence.name == _actualList[index]._sequence.name ){
							slaves[j]._enabled = enable;
							break;
						}
					}
				}
			}
		}
	}

	public void Delete(string name) 
	{
		for( int i=0; i < _actualList.Count; i++ ){
			// delete any empty objects
			if( _actualList[i] == null || _actualList[i]._sequence == null ){
				_actualList.RemoveAt(i);
				i--; continue;
			}

			if( _actualList[i]._sequence.name == name ){
				// Only the first entry with this name is removed. Delete(int) then removes it by
				// name from each slave, and each slave passes the removal on to its own slaves.
				Delete(i);
				return;
			}
		}

		// possibly reported in error or not found
		Debug.LogError("Warning! No element found to delete! Name: " + name + " Spin name: "+gameObject.name );
	}

	// delete item at index
	public void Delete(int index) 
	{
		ReelSpinListEntry entry = _actualList[index];
		_actualList.RemoveAt(index);
		
		// if it has a sequence, delete it from all slave lists
		if( entry._sequence != null ){
			string name = entry._sequence.name;
			DeleteSlaveListElement(name);
		}
	}

	public void SwapActualListElements(string name1, string name2) {
		SwapElements(_actualList, name1, name2);
	}

	// swap two elements
	private void SwapElements(List<ReelSpinListEntry> list, int index1, int index2) 
	{
		ReelSpinListEntry entry1 = list[index1];
		list[index1] = list[index2];
		list[index2] = entry1;
	}

	// swap two elements
	public void SwapElements(List<ReelSpinListEntry> list, string name1, string name2) 
	{
		// check first, in case any mater lists or links where not set or updated
		CheckMasterListAndSequenceLinks();

		int index1 = -1;
		int index2 = -1;

		if( list != null && list.Count > 0 ){
			// find the indexes first
			for( int i = 0; i < list.Count; i++ ){
				if( list[i]._sequence.name == name1 ){
					// With duplicate names, the last match wins.
					if( index1 != -1 ){
						Debug.LogError("Warning! Duplicate spin names found! "+gameObject.name + " Name1: "+name1);
					}
					index1 = i;
				}
				if( list[i]._sequence.name == name2 ){
					if( index2 != -1 ){
						Debug.LogError("Warning! Duplicate spin names found! "+gameObject.name + " Name2: "+name2);
					}
					index2 = i;
				}
			}

			if( index1 == -1 ){
				Debug.LogError("Warning! Could not find spin with name "+ name1 + " List: "+gameObject.name);
				return;
			}
			if( index2 == -1 ){
				Debug.LogError("Warning! Could not find spin with name "+ name2 + " List: " +gameObject.name);
				return;
			}

			SwapElements(list, index1, index2);
		} else {
			Debug.LogError("No actual list! " + gameObject.name);
		}
	}

	// this button is clicked either way, up or down
	private void MoveButtonClicked(int index, int index2) 
	{
		SwapElements(_actualList, index, index2);

		// The names are read after the swap. Swapping by name gives the same result in either
		// order.
		string name2 = _actualList[index2]._sequence.name;
		string name1 = _actualList[index]._sequence.name;
		
		// if I have slave lists, meaning I'm a master list and the items are all actual items, then also update all my slaves
		if( _actualList[index]._ourCustomSpin && _actualList[index2]._ourCustomSpin ){
			SwapSlaveListElements(name2, name1);
		}

	}

	public void MoveUp(int index) 
	{
		// index must be at least 1, or the swap goes out of range.
		MoveButtonClicked(index, index-1);
	}

	public void MoveDown(int index) 
	{
		// index must be below Count - 1.
		MoveButtonClicked(index, index+1);
	}

}
