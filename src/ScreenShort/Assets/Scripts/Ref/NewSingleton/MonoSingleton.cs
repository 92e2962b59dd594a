/*
 * Component singleton. Instance finds an existing T in the scene or creates a GameObject named
 * after T and adds T to it. Awake keeps the first instance across scene loads and calls Init. Any
 * later duplicate is destroyed, using DestroyImmediate outside play mode.
 */
using UnityEngine;


public class MonoSingleton<T> : MonoBehaviour where T : Component
{
	private static T _instance;
	private static bool _applicationIsQuitting = false; 

	public static T Instance
	{ 
		get
		{
			return GetInstance ();
		}
	}

	public static T GetInstance()
	{  
		// Instance requiered for the first time, we look for it  
		if (_instance == null && !_applicationIsQuitting)  
		{   
			System.Type t = typeof(T);   
			_instance = (T)FindObjectOfType(t);   
			if (_instance == null)    
			{    
				var go = new GameObject(typeof(T).Name);    
				_instance = go.AddComponent<T> ();
			}  
		}  
		return _instance;
	}

	public static void DestroyInstance()
	{
		if (_instance != null) 
			GameObject.Destroy (_instance.gameObject);
		_instance = null;
	}

	protected virtual void Awake()  
	{   
		if (_instance != null && _instance.gameObject != gameObject) 
		{   
			if (Application.isPlaying)
			{
				Destroy(gameObject);
			}
			else
			{
				DestroyImmediate(gameObject);
			}
			return;
		}
		else if (_instance == null)    
		{    
			_instance = this.GetComponent<T>(); 
		}  
		DontDestroyOnLoad (gameObject);
		Init ();
	} 

	protected virtual void OnDestroy() 
	{  
		if (_instance != null && _instance.gameObject == gameObject)   
		{   
			// Once the live instance is destroyed, Instance stops creating a new one and returns
			// null. Nothing in this class resets the flag.
			_applicationIsQuitting = true;  
			_instance = null;  
		} 
	}
	public static bool HasInstance()
	{
		return _instance != null;
	}

	protected virtual void Init() 
	{

	}
}
