/// <summary>
/// Told when a press begins and ends; FireCtrlBase implements it, and Player tells the fire controls from its input.
/// </summary>
public interface TouchCtrlSub
{
	void OnTouchBegin();
	void OnTouchEnd();
}
