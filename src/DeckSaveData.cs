/*
 * Holds a saved deck of six member slots and a timestamp; after deserialization the deck counts as
 * empty unless some slot holds a non-negative value.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
class DeckSaveData
{
	public bool IsDirty { get; private set; }
	
	private bool isEmpty = true;
	public DateTime dateTime = new DateTime ();
	public int[] member = new int[6];

	public bool IsEmpty {
		get { return isEmpty; }
	}

	[OnDeserialized]
	private void OnDeserialized (StreamingContext context)
	{
		isEmpty = true;
		for (int i = 0; i < 6; ++i) {
			if (member [i] >= 0) {
				isEmpty = false;
				break;
			}
		}
	}
}
