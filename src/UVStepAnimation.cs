using UnityEngine;

/// <summary>
/// Steps a sprite-sheet texture offset through FrameCount cells laid out left to right, then
/// downward, advancing one cell every timeStep seconds.
/// </summary>
public class UVStepAnimation : MonoBehaviour
{
    public int 		horizontalCoun	= 4;
    public int 		verticalCount	= 4;
    public int 		FrameCount		= 16;   //количество ключевых кадров в анимации		
	public float 	timeStep		= 0.1f;
	public bool		autoStart		= true;			//автоматически стартовать
	public bool 	loop			= true;			//зациклить анимацию. в противном случае будет воспроизведена 1 раз
    public bool     reverceMode     = false;        //воспроизведение анимации в обратном порядке
    public bool     randomStartFrame = false;        //начать воспроизведение анимации с случайного кадра

    private int 	_currentFrame;                  //текущий ключевой кадр
    private int     _startFrame;                    //кадр с которого начинается воспроизведение анимации
	private float	_horizontalSize = 0.25f;
	private float	_verticalSize	= 0.25f;
	private float	_nextTime;						//время запуска воспроизведения следующего ключевого кадра
	private bool	_isPlaying		= false;		//воспроизводится ли сейчас анимация

	void Start()
	{
		// Cell size in UV units, e.g. 4 columns give 0.25 per cell; horizontalCoun and
		// verticalCount must not be zero.
		_horizontalSize = 1f/horizontalCoun;
		_verticalSize = 1f/verticalCount;
		if (autoStart) Play();
	}

	public void Play()
	{
        _currentFrame = _startFrame = 0;
        if(randomStartFrame)
        {
            // Random.Range with int bounds excludes the upper bound, so the start frame is
            // 0..FrameCount-1.
            _currentFrame = _startFrame = Random.Range(0, FrameCount);
        }

		SetFrame(_currentFrame);
		_nextTime = Time.time + timeStep;
		_isPlaying = true;
	}

	void Update()
	{
		if (!_isPlaying) return;
		if (Time.time > _nextTime)
		{
            if (reverceMode)
            {
                // Adding FrameCount before the modulo keeps the result non-negative when stepping
                // back from frame 0.
                _currentFrame = (_currentFrame - 1 + FrameCount) % FrameCount;
            }
            else
            {
                _currentFrame = (_currentFrame + 1) % FrameCount;                
            }
            //отключить анимацию только в том случае, когда отключен режим зацикливания и мы вернулись к 1 кадру,
            //те уже воспроизвели анимацию
			if (!loop && _currentFrame == _startFrame)
			{
				_isPlaying = false;
				return;
			}
			SetFrame (_currentFrame);
			_nextTime = Time.time + timeStep;
		}
	}

	private void SetFrame(int frame)
	{
		// Frame 5 on a 4-wide sheet gives column 1 and row 1, an offset of (0.25, -0.25); rows go
		// down, hence the negated Y.
		float offX = _horizontalSize * (frame % horizontalCoun);
		float offY = _verticalSize * Mathf.Floor((float)frame / horizontalCoun);
		Vector2 offSet = new Vector2(offX, -offY);
		// Renderer.material makes a per-object material instance, so each tile animates on its
		// own.
		GetComponent<Renderer>().material.mainTextureOffset = offSet;
	}
}
