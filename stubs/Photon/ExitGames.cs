// Stand-in for ExitGames' Photon client library types (Photon's cloud is not rebuilt): Hashtable, DebugLevel, OperationResponse.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	// Photon's property table: a dictionary whose indexer gives null for a missing key.
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() { }
		public Hashtable(int capacity) : base(capacity) { }

		public new object this[object key]
		{
			get { object value; return TryGetValue(key, out value) ? value : null; }
			set { base[key] = value; }
		}
	}

	public enum DebugLevel { OFF, ERROR, WARNING, INFO, ALL }

	// An operation's answer from the server (only named by IPunCallbacks.OnWebRpcResponse here).
	public class OperationResponse { }
}
