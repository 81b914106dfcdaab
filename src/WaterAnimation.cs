using UnityEngine;

/// <summary>
/// Scrolls the main texture offset at uvwSpeed UV units per second.
/// </summary>
public class WaterAnimation : MonoBehaviour
{
	public Vector2 uvwSpeed; // Использует X и Y, чтобы получить их

	void Start()
	{
	
	}

	// Обновить вызываемый FRAME
	void Update()
	{
		var _offset = GetComponent<Renderer>().material.mainTextureOffset;
		_offset += uvwSpeed * Time.deltaTime;
		// Wrapping at 1 keeps the offset small so float precision does not drift over long
		// sessions.
		_offset.x = _offset.x % 1f;
		_offset.y = _offset.y % 1f;
		GetComponent<Renderer>().material.mainTextureOffset = _offset;
	}
}
