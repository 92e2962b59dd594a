/*
 * Starts the game framework singleton once this component's Start runs.
 */
using UnityEngine;

public class GameInit : MonoBehaviour {
	void Start () {
        MonoSingleton<GameFrameWork>.Instance.OnStart();
	}
}
