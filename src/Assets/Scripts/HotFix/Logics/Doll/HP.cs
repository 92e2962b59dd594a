using UnityEngine;

/// <summary>
/// Keeps this object upright every frame, whatever its parent's rotation.
/// </summary>
public class HP : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        transform.rotation = Quaternion.Euler(0, 0, 0);
	}
}
