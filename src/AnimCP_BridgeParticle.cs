/*
 * Drives a particle system from a capture point's progress. It starts the system once capture
 * begins and stops it when capture completes, unless destroyWhenCaptured is set. Every frame it
 * also scales particle start size and lifetime linearly between the x and y of their ranges.
 */
using UnityEngine;

public class AnimCP_BridgeParticle : MonoBehaviour 
{
    public CapturePoint capturePoint;
    public bool destroyWhenCaptured = true;
    public Vector2 lifeTimeScale;
    public Vector2 sizeScale;


    ParticleSystem _particleSystem;


    void Start () 
    {
        _particleSystem = GetComponent<ParticleSystem>();
	}

	void Update () 
    {
        if (capturePoint != null)
        {
            if (capturePoint.capturedPercent > 0 && !_particleSystem.isPlaying)
            {
                _particleSystem.Play();
            }
            if (capturePoint.IsCaptured())
            {
                if (destroyWhenCaptured)
                {
                    Destroy();
                }
                else if (_particleSystem.isPlaying)
                {
                    _particleSystem.Stop();
                }
            }
            // At 0 percent the size is sizeScale.x and at 100 it is sizeScale.y; with x=1, y=3 and
            // 25 percent it is 1 + 2 * 0.25 = 1.5.
            _particleSystem.startSize = sizeScale.x + (sizeScale.y - sizeScale.x) * (capturePoint.capturedPercent / 100.0f);
            _particleSystem.startLifetime = lifeTimeScale.x + (lifeTimeScale.y - lifeTimeScale.x) * (capturePoint.capturedPercent / 100.0f);
        }
        else
        {
            Destroy();
        }
	}

    void Destroy()
    {
    }
}
