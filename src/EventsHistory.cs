/*
 * Keeps two networking aids for Photon views: a history of plain RPCs that is replayed to each
 * player who joins later, and a "reliable" RPC channel that resends calls until they are
 * acknowledged. Reliable calls wait in a bounded linked list, newest first, and a coroutine
 * resends any whose 1.25 s wait has passed until the receiver returns the call's id through
 * CallBackReliableRPC. Receivers remember recent ids in a second bounded list, so a repeated copy
 * is handled once but acknowledged every time. All state is static and reached through the
 * instance stored in Awake, so the static send methods depend on Awake having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Action = System.Action;

public class EventsHistory : Photon.MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the static send methods read buffer sizes and photonView through it.
	/// </summary>
	private static EventsHistory This;

	/// <summary>
	/// Размер буфера посланных RPC
	/// </summary>
	public int relatedSendBuffer = 100;
	/// <summary>
	/// Размер буфера полученных RPC
	/// </summary>
	public int relatedReciveBuffer = 100;
	/// <summary>
	/// За сколько вызовов обрабатывать буфер посланных RPC
	/// (стобы они успевали дойти)
	/// </summary>
	public int processRPCCount = 20;

	/// <summary>
	/// Every call made through RPC(), replayed by WhenPlayerConnected; it is emptied only in
	/// OnFrontedStarted.
	/// </summary>
	static List<RPCEvent> rpcEvents = new List<RPCEvent>();
	static List<PhotonPlayer> players = new List<PhotonPlayer>();

	/// <summary>
	/// One pending reliable call, kept until acknowledged; nextCallTime is the unscaled time of its
	/// next resend.
	/// </summary>
	protected class ReliableRPC
	{
		public string funcName;
		public object[] callParams;
		public int viewId;
		public int playerId;
		public string rpcId;
		public float nextCallTime;
	}

	/// <summary>
	/// When this list is full, the oldest (last) node is reused for the new call and counted in
	/// sendBufferOverflow.
	/// </summary>
	private static LinkedList<ReliableRPC> _sendedReliableRPC = new LinkedList<ReliableRPC>();
	/// <summary>
	/// Ids of recently handled incoming reliable calls, newest first, used to drop repeats.
	/// </summary>
	private static LinkedList<string> _receivedReliableRPC = new LinkedList<string>();
	static int _rpcCounter = 0;
	static int _initId = 0;

	protected static int sendBufferOverflow = 0;

	void Awake()
    {
		This = this;

        // Stops earlier coroutines of this component and clears the cursor before starting the
        // resend loop.
        StopAllCoroutines();
	    sendIEnumNode = null;
        StartCoroutine(SendReliableRPCCoroutinue());
        // Random per-run part of each rpcId, so ids from separate runs are unlikely to repeat even
        // though _rpcCounter starts at zero.
        _initId = UnityEngine.Random.Range(0, 10000);
    }
	
	void OnFrontedStarted()
	{
		rpcEvents.Clear();
		players.Clear();
		ResetReliableRPC();
	}

	struct RPCEvent
	{
		public string funcName;
		public object[] callParams;
		public PhotonView view;
	}

	void OnPhotonPlayerConnected(PhotonPlayer player)
	{
		if(!players.Contains(player))
			players.Add(player);
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		// The loop removes every copy of the player.
		while(players.Contains(player))
			players.Remove(player);
	}

	public static void RPC(string name, PhotonView view, params object[] callParams)
	{
		var ev = new RPCEvent();
		ev.funcName = name;
		ev.callParams = callParams;
		ev.view = view;

		// Recorded before sending, so later joiners get it too; the local player is skipped and
		// gets no call.
		rpcEvents.Add(ev);

		foreach (var player in players)
		{
			if (!player.isLocal)
			{
				view.RPC(name, player, callParams);
			}
		}
	}

	public static void WhenPlayerConnected(PhotonPlayer player)
	{
		if (!players.Contains(player))
			players.Add(player);
				
		// i advances only when an entry is kept, since RemoveAt shifts the next entry into slot i.
		for(int i = 0; i < rpcEvents.Count;)
		{
			if(rpcEvents[i].view == null)
			{
				rpcEvents.RemoveAt(i);
				continue;
			}
			rpcEvents[i].view.RPC(rpcEvents[i].funcName,player,rpcEvents[i].callParams);
			i++;
		}
	}

	static void ResetReliableRPC()
	{
		_sendedReliableRPC.Clear();
		_receivedReliableRPC.Clear();
		if (sendBufferOverflow > 0)
		{
			Debug.LogError("Buffer overflow: " + sendBufferOverflow);
			sendBufferOverflow = 0;
		}
	}

	protected LinkedListNode<ReliableRPC> sendIEnumNode;
	/// <summary>
	/// Walks the list in slices, yielding after processRPCCount + 1 nodes: with 20 and 50 pending
	/// calls, one pass covers 21, 21, then 8 nodes. The cursor is a field so CallBackReliableRPC
	/// can move it past a node it removes while the loop is paused.
	/// </summary>
	protected IEnumerator SendReliableRPCCoroutinue()
	{
		while (true)
		{
			sendIEnumNode = _sendedReliableRPC.First;
		    int counter = 0;
			while (sendIEnumNode != null)
			{
                counter++;
				if(sendIEnumNode.Value.nextCallTime <= Time.unscaledTime)
					SendReliableRPC(sendIEnumNode.Value);
				sendIEnumNode = sendIEnumNode.Next; 
				if (counter > processRPCCount)
				{
					counter = 0;
					yield return null;
				}
			}
			yield return null;
		}
	}

	public static void SendReliableRPCToAll(string funcName, PhotonView view, params object[] callParams)
	{
		foreach (var it in PhotonNetwork.otherPlayers)
			SendReliableRPC(funcName, view, it, callParams);
	}

	public static void SendReliableRPC(string funcName, PhotonView view, PhotonPlayer player, params object[] callParams)
	{
		ReliableRPC rpc;
		// When the buffer is full, the oldest pending call is taken over and moved to the front,
		// so it is no longer retried.
		if (_sendedReliableRPC.Count < This.relatedSendBuffer)
		{
			rpc = new ReliableRPC();
			_sendedReliableRPC.AddFirst(rpc);
		}else
		{
			var n = _sendedReliableRPC.Last;
			_sendedReliableRPC.RemoveLast();
			_sendedReliableRPC.AddFirst(n);
			rpc = n.Value;

			sendBufferOverflow++;
		}

		// Three parts joined by dashes; the increasing counter keeps ids distinct within a run.
		rpc.rpcId = PlayFabCtrl.PlayFabId + "-" + _initId + "-" + _rpcCounter++;
		rpc.funcName = funcName;
		rpc.viewId = view.viewID;
		rpc.playerId = player.ID;
		rpc.callParams = callParams;
		SendReliableRPC(rpc, player);
	}

	static void SendReliableRPC(ReliableRPC rpc)
	{
		SendReliableRPC(rpc, PhotonPlayer.Find(rpc.playerId));
	}

	static void SendReliableRPC(ReliableRPC rpc, PhotonPlayer player)
	{
		// The time is set before the null check, so a call for an absent player is retried after
		// the same delay instead of on every pass.
		rpc.nextCallTime = Time.unscaledTime + 1.25f;
		if (player == null)
			return;
		This.photonView.RPC("CallReliableRPC", player, rpc.funcName, rpc.viewId, rpc.rpcId, PhotonNetwork.player.ID, rpc.callParams);
	}

	[PunRPC]
	void CallReliableRPC(string funcName, int viewId, string rpcId, int callBackPlayerId, params object[] callParams)
	{
		// A repeated id skips dispatch but is still acknowledged below, since an earlier
		// acknowledgement may have been lost.
		if (!_receivedReliableRPC.Contains(rpcId))
		{
			if (_receivedReliableRPC.Count < This.relatedReciveBuffer)
			{
				_receivedReliableRPC.AddFirst(rpcId);
			}else
			{
				var n = _receivedReliableRPC.Last;
				_receivedReliableRPC.RemoveLast();
				_receivedReliableRPC.AddFirst(n);
				n.Value = rpcId;
			}

			while (_receivedReliableRPC.Count > relatedReciveBuffer)
				_receivedReliableRPC.RemoveLast();

			// Handler exceptions are logged so the acknowledgement still goes out.
			var view = PhotonView.Find(viewId);
			if (view != null)
			{
                try {
                    Dispatch(view.gameObject, funcName, callParams);
                }
                catch (Exception exc)
                {
                    Debug.LogError("CallReliableRPC error: " + exc);
                }
            }
		}

		var player = PhotonPlayer.Find(callBackPlayerId);
		if (player != null)
		{
			photonView.RPC("CallBackReliableRPC", player, rpcId);
		}else{
			Debug.Log("CallReliableRPC, Bad callBackPlayer!" + callBackPlayerId);
		}
	}

    [PunRPC]
	void CallBackReliableRPC(string rpcId)
	{
		var lastNode = _sendedReliableRPC.First;
		while (lastNode != null)
		{
			var tnode = lastNode.Next;
			if (lastNode.Value.rpcId == rpcId)
			{
				// Moving the cursor first lets the paused loop continue with the following call
				// rather than from a detached node.
				if (lastNode == sendIEnumNode)
					sendIEnumNode = sendIEnumNode.Next;
				_sendedReliableRPC.Remove(lastNode);
				return;
			}
			lastNode = tnode;
		}
		// A second acknowledgement for the same call lands here, because the first one already
		// removed it.
		Debug.Log("maybe ReliableRPC already removed!: " + rpcId);
	}

	/// <summary>
	/// With no parameters the method is called without an argument; otherwise the whole array goes
	/// as one argument, so receivers take object[] (as ReliableRPCSendDeath does).
	/// </summary>
	static void Dispatch(GameObject go, string method, object[] p)
	{
		if(p == null || p.Length == 0)
			go.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		else
			go.SendMessage(method, p, SendMessageOptions.DontRequireReceiver);
	}
}
