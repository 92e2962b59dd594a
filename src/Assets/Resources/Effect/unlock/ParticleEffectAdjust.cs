/*
 * Scales this object uniformly at startup by the screen's width-to-height ratio divided by 0.461.
 */
using UnityEngine;

public class ParticleEffectAdjust : MonoBehaviour {
    void Awake()
    {
        float ratio = (float)Screen.currentResolution.width / Screen.currentResolution.height;

        float adjustValue = ratio / 0.461f;
        transform.localScale = new Vector3(adjustValue, adjustValue, adjustValue);
    }
}
