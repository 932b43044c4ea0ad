/*
 * Holds a localization id and its text, and caches the id's Animator.StringToHash value so a
 * lookup can match either by integer hash or by exact string.
 */
using UnityEngine;
using System;

class LocTriplet
{
	public LocTriplet(string _id, string _data)
	{
		id = _id;
		data = _data;
		hash = Animator.StringToHash(_id);
	}
	
	public bool Matches(int tgtHash)
	{
		return hash == tgtHash;
	}

	public bool Matches(string tgtId)
	{
		return id.Equals(tgtId);
	}

	public string GetId()
	{
		return id;
	}
	
	public string GetString()
	{
		return data;
	}

	int hash;
	string id;
	string data;
}
