/*
 * Shows the chat history with one friend and sends them messages through PhotonChatCtrl. SetFriend
 * has to be called before each enable, because OnDisable clears the friend id. An empty id leaves
 * the history blank and blocks sending. Opening the chat, or a new message from that friend,
 * removes them from the unread set and tells the friends and match panels to update.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrivateChatPanel : MonoBehaviour {
	public FriendsPanel friendPanel;
	public MatchGamePanel matchPanel;
	
	public UIScrollView scrollView;
	public UILabel messagesLabel;
	
	public UILabel friendName;
	public UILabel messageForSend;
	
	protected string playFabId;
	protected string userName;
	
	public void SetFriend(string playFabId, string userName) {
		this.userName = userName;
		this.playFabId = playFabId;
		friendName.text = userName;
	}
	
	/// <summary>
	/// Each message gets a leading newline, so the text opens with a blank line; the scroll view is
	/// then clamped to the new content.
	/// </summary>
	private void UpdateMessages() {
		string txt = string.Empty;
		if(!string.IsNullOrEmpty(playFabId)) {
			var list = PhotonChatCtrl.GetMessages(playFabId);
			for(int i = 0; i < list.Count; i++) {
				txt += "\n";
				txt += list[i];
			}
		}
		messagesLabel.text = txt;
		scrollView.RestrictWithinBounds(false);
	}
	
	private void Awake() {
		PhotonChatCtrl.onNewMessage += OnNewMessage;
	}
	
	private void OnDestroy() {
		PhotonChatCtrl.onNewMessage -= OnNewMessage;
	}
	
	private void OnEnable() {
		messageForSend.text = string.Empty;
		UpdateMessages();
		if(!string.IsNullOrEmpty(playFabId)) {
			PhotonChatCtrl.unreadedMessagesFrom.Remove(playFabId);
			MarkAsReaded(playFabId);
		}
	}
	
	private void OnDisable() {
		playFabId = string.Empty;
		userName = string.Empty;
	}
	
	public void OnSend() {
		if(string.IsNullOrEmpty(playFabId) || string.IsNullOrEmpty(messageForSend.text)) return;
		PhotonChatCtrl.SendMessage(playFabId, messageForSend.text);
		messageForSend.text = string.Empty;
		UpdateMessages();
		// The UIInput value is cleared as well as the label, so the old text does not stay in the
		// input.
		messageForSend.GetComponent<UIInput>().value = string.Empty;
	}
	
	public void OnBack() {
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Messages from anyone other than the open friend stay unread.
	/// </summary>
	private void OnNewMessage(string fromPlayFabId, string fromUserName, string message) {
		if(string.IsNullOrEmpty(playFabId)) return;
		if(fromPlayFabId == playFabId) {
			UpdateMessages();
			MarkAsReaded(fromPlayFabId);
		}
	}
	
	private void MarkAsReaded(string fromPlayFabId) {
		PhotonChatCtrl.unreadedMessagesFrom.Remove(fromPlayFabId);
		if(friendPanel != null) friendPanel.OnFriendsChange();
		if(matchPanel != null) matchPanel.UpdateUnreadedMessagesCount();
	}
}
