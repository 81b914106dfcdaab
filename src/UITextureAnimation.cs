/*
 * Plays a sprite-sheet animation by moving a UITexture's UV window across a grid of horizontalCoun
 * by verticalCount frames. Start sizes the window to one cell and plays if autoStart is set. Play
 * picks the start frame, and Update steps forward or backward every timeStep seconds, wrapping by
 * FrameCount. Without loop, playback stops when it returns to the start frame.
 */
using UnityEngine;

public class UITextureAnimation : MonoBehaviour {
    
    protected UITexture _uiTexture;
	
	
	public int horizontalCoun = 4;
	public int verticalCount = 4;
	
	public int FrameCount = 16;
	public float timeStep = 0.1f;
	
	private int _currentFrame = 0;
	private int _startFrame = 0;
	
	public bool reverceMode = false;
    public bool randomStartFrame = false;
    
	public bool autoStart = true;
	public bool loop = true;
	
	private float _horizontalSize = 0.25f;
	private float _verticalSize = 0.25f;
	
	private float _nextTime = 0;
	
	void Awake()
	{
        _uiTexture = GetComponent<UITexture>();
	}
	
	// Use this for initialization
	void Start ()
	{
		_horizontalSize = 1.0f / (float)horizontalCoun;
		_verticalSize = 1.0f / (float)verticalCount;
        
        Rect rect = _uiTexture.uvRect;
        rect.width = _horizontalSize;
        rect.height = _verticalSize;

        _uiTexture.uvRect = rect;

		if(autoStart) Play();
	}
	
	private bool _isPlaying = false;

	public void Play()
	{
		_currentFrame = _startFrame = 0;

        if (randomStartFrame)
        {
            _currentFrame = _startFrame = Random.Range(0, FrameCount);
        }
        SetFrame(_currentFrame);
		
		_nextTime = Time.time + timeStep;
		
		_isPlaying = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!_isPlaying) return;
		
		if(Time.time > _nextTime)
		{
			// Adding FrameCount before the modulo keeps reverse stepping non-negative; for
			// example, frame 0 becomes FrameCount - 1.
			if(reverceMode) _currentFrame = (_currentFrame - 1 + FrameCount) % FrameCount;
			else _currentFrame = (_currentFrame + 1) % FrameCount;
			
			if(!loop && _currentFrame == _startFrame)
			{
				_isPlaying = false;
				return;
			}
			
			SetFrame(_currentFrame);
			
			_nextTime = Time.time + timeStep;
		}
	}
	
	void SetFrame(int frame)
	{
        // The column is frame modulo horizontalCoun and the row is integer division, with rows
        // moving down as negative y. Example: in a 4x4 grid, frame 6 gives x 0.5 and y -0.25.
        float i = _horizontalSize * (float)(frame % horizontalCoun);
        float j = _verticalSize * (float)Mathf.Floor((float)(frame / horizontalCoun));

        Vector2 addVec = new Vector2(i, -j);
        Rect rect = _uiTexture.uvRect;
        rect.x = addVec.x;
        rect.y = addVec.y;

        _uiTexture.uvRect = rect;
	}
}
