// Stand-in for PUN classic's PhotonView, Photon.MonoBehaviour, PunRPC, PhotonTargets, PhotonMessageInfo, PhotonStream (cloud not rebuilt): view ids and local RPCs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly double timestamp;
	public readonly PhotonView photonView;

	internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view) { this.sender = sender; this.timestamp = timestamp; photonView = view; }
}

public class PhotonStream
{
	readonly bool write;
	readonly List<object> data;
	int next;

	public PhotonStream(bool write, object[] incomingData) { this.write = write; data = incomingData == null ? new List<object>() : incomingData.ToList(); }

	public bool isWriting { get { return write; } }
	public bool isReading { get { return !write; } }
	public void SendNext(object obj) { if (write) data.Add(obj); else Debug.LogError("PhotonStream: SendNext on a reading stream"); }
	public object ReceiveNext() { if (write) { Debug.LogError("PhotonStream: ReceiveNext on a writing stream"); return null; } return data[next++]; }
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
	}
}

public class PhotonView : UnityEngine.MonoBehaviour
{
	// Public fields so that Instantiate copies them.
	public int viewIdField;
	public int ownerId;

	internal static Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

	// Setting the id registers the view under it; the owner is the player whose id range holds it (0: the scene).
	public int viewID
	{
		get { return viewIdField; }
		set { Unregister(); viewIdField = value; ownerId = value / PhotonNetwork.MAX_VIEW_IDS; Register(); }
	}

	// Mine when I own it, or when I am master and its owner is not in the room (scene views); always offline.
	public bool isMine
	{
		get
		{
			if (PhotonNetwork.offlineMode || ownerId == PhotonNetwork.player.ID) return true;
			return PhotonNetwork.isMasterClient && PhotonPlayer.Find(ownerId) == null;
		}
	}

	public static PhotonView Find(int viewID)
	{
		PhotonView view;
		return views.TryGetValue(viewID, out view) && view != null ? view : null;
	}

	public void TransferOwnership(PhotonPlayer newOwner) { ownerId = newOwner.ID; }

	void Awake() { Register(); }
	void OnDestroy() { Unregister(); }
	void Register() { if (viewIdField != 0) views[viewIdField] = this; }
	void Unregister() { PhotonView v; if (views.TryGetValue(viewIdField, out v) && ReferenceEquals(v, this)) views.Remove(viewIdField); }

	// All runs here now, ViaServer when the server relays it back; MasterClient runs here when this client is master;
	// Others reach nobody here: no other client runs in this process (PhotonHost.sent keeps what went to them).
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (!PhotonNetwork.CanSend(methodName)) return;
		if (target != PhotonTargets.MasterClient || !PhotonNetwork.isMasterClient) PhotonHost.Record(this, methodName, target, null, parameters);
		switch (target)
		{
			case PhotonTargets.All:
			case PhotonTargets.AllBuffered:
				Execute(methodName, parameters);
				break;
			case PhotonTargets.AllViaServer:
			case PhotonTargets.AllBufferedViaServer:
				PhotonNetwork.Answer(() => { if (this != null) Execute(methodName, parameters); });
				break;
			case PhotonTargets.MasterClient:
				if (PhotonNetwork.isMasterClient) Execute(methodName, parameters);
				break;
		}
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		if (!PhotonNetwork.CanSend(methodName)) return;
		if (targetPlayer != null && targetPlayer.isLocal) Execute(methodName, parameters);
		else if (targetPlayer != null) PhotonHost.Record(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
	}

	// Runs the [PunRPC] method of that name and these arguments on every script of this GameObject, with a
	// PhotonMessageInfo last when the method takes one.
	void Execute(string methodName, object[] args)
	{
		args = args ?? new object[0];
		bool found = false;
		foreach (var mb in GetComponents<UnityEngine.MonoBehaviour>())
		{
			bool withInfo;
			var m = FindRpc(mb.GetType(), methodName, args, out withInfo);
			if (m == null) continue;
			found = true;
			var callArgs = withInfo ? args.Concat(new object[] { new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this) }).ToArray() : args;
			PhotonNetwork.Invoke(mb, m, callArgs);
		}
		if (!found) Debug.LogError("PhotonView " + viewIdField + " (" + name + ") has no [PunRPC] method " + methodName + " taking " + args.Length + " argument(s)");
	}

	static MethodInfo FindRpc(Type type, string name, object[] args, out bool withInfo)
	{
		withInfo = false;
		for (var t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
				var ps = m.GetParameters();
				if (ps.Length == args.Length && Match(ps, args)) return m;
				if (ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo) && Match(ps, args)) { withInfo = true; return m; }
			}
		return null;
	}

	// Each argument fits its parameter (null for any reference type); PUN matches the types, it does not convert.
	static bool Match(ParameterInfo[] ps, object[] args)
	{
		for (int i = 0; i < args.Length; i++)
		{
			var pt = ps[i].ParameterType;
			if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i])) return false;
		}
		return true;
	}
}
