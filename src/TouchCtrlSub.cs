/// <summary>
/// Told by TouchCtrl when a press on the game layer begins and ends.
/// </summary>
public interface TouchCtrlSub
{
	void OnTouchBegin();
	void OnTouchEnd();
}
