/*
 * Produces repeatable random values from an array of integers generated once. Each read takes the
 * next integer and wraps to the start, so resetting currentPos or copying the array replays the
 * same sequence.
 */
using PlayFab.ClientModels;
using UnityEngine;

public class PredefinedRandom
{
    int[] _values;
    int pos;
    public PredefinedRandom()
    {
    }
    public PredefinedRandom(int size)
    {
        _values = new int[size];
        for (int i = 0; i < size; i++)
        {
            // Unity's integer Range excludes the maximum, so values lie in [0, int.MaxValue - 1].
            _values[i] = Random.Range(0, int.MaxValue);
        }        
    }
    public int currentPos
    {
        get { return pos; }
        set { pos = value; }
    }
    public float Range(float min, float max)
    {
        // Scales the next stored integer into [min, max), consuming one value.
        return min + value / (float)int.MaxValue * (max - min);
    }

    public Vector2 insideUnitCircle
    {
        get
        {
            float angle = Range(0, Mathf.PI * 2);
            Vector2 vec = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            vec.Normalize();
            // The square root of a uniform radius spreads points evenly over the disc's area. Each
            // read consumes two values.
            vec *= Mathf.Sqrt(Range(0, 1));
            return vec;
        }
    }
    public int[] values
    {
        get
        {
            return _values;
        }
        set
        {
            _values = value;
        }
    }
    public int value
    {
        get
        {
            // Wraps to the start once the end is reached. The parameterless constructor leaves the
            // array null, so values must be set first.
            if (pos >= _values.Length)
                pos = 0;
            return _values[pos++];
        }
    }
}
