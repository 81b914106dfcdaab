/*
 * Keeps a per-object list of named debug values. Static Clear and Add find the DebugInfo nearest a
 * behaviour's object through FindDbg and change its list. ToString renders the list for display.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugInfo : MonoBehaviour
{
	public class Entry
	{
		public object	value;
		public string	name;
		
		public Entry(object val, string nm)
		{
			value = val;
			name = nm;
		}
	}
	
	List<Entry> parameters = new List<Entry>();
	
	/// <summary>
	/// Checks the object and all its children first, then walks up the parent chain, checking each
	/// ancestor itself but not the ancestor's other children; returns null for a null object or
	/// when nothing is found.
	/// </summary>
	public static DebugInfo FindDbg(GameObject inGO)
	{	
		if(inGO == null)
			return null;
		
		var dbg = (inGO.GetComponentInChildren(typeof(DebugInfo)) as DebugInfo);
		
		if(dbg == null)
		{
			var go = inGO;
			while(go.transform.parent != null)
			{
				go = go.transform.parent.gameObject;
				
				dbg = (go.GetComponent(typeof(DebugInfo)) as DebugInfo);
				if(dbg != null)
					break;
			}
		}
		
		return dbg;
	}
	
	public static void Clear(MonoBehaviour beh)
	{
		var dbg = FindDbg(beh.gameObject);
		if(dbg!=null)
		{
			dbg.parameters.Clear();
		}
	}
	
	public static void Add(MonoBehaviour beh, object paramater, string name)
	{
		var dbg = FindDbg(beh.gameObject);
		if(dbg!=null)
		{
			dbg.parameters.Add(new DebugInfo.Entry(paramater, name));
		}
	}
	
	/// <summary>
	/// Entries come out in the order they were added, one "name: value" per line, e.g. two entries
	/// give "hp: 5\nammo: 3\n".
	/// </summary>
	public override string ToString()
	{
		string ret = string.Empty;
		
		foreach(var p in parameters)
			ret += (p.name + ": " + p.value.ToString() + "\n");
			
		return ret;
	}
}
