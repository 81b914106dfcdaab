/*
 * Scrolls the main texture vertically; an input of 0.5 gives an offset of -1.5.
 */
using UnityEngine;

public class CaterpillarUVAnim : MonoBehaviour 
{
    public void SlideByRelativ(float relativ)
    {
        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0.0f, relativ * -3.0f));
    }
}
