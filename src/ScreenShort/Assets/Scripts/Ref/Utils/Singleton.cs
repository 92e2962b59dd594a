/// <summary>
/// Lazily builds one T with new() on first Instance or CreateInstance access and then calls its
/// Init. DestroyInstance calls UnInit and drops the instance, so the next access builds a fresh
/// one.
/// </summary>
public class Singleton<T> where T : class, new()
{
	private static T s_instance;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				Singleton<T>.CreateInstance();
			}
			return s_instance;
		}
	}

	public static void CreateInstance()
	{
		if (s_instance == null)
		{
			s_instance = new T();
			(s_instance as Singleton<T>).Init();
		}
	}

	public static void DestroyInstance()
	{
		if (s_instance != null)
		{
			(s_instance as Singleton<T>).UnInit();
			s_instance = null;
		}
	}

	public static bool HasInstance()
	{
		return s_instance != null;
	}

	public virtual void Init()
	{
	}

	public virtual void UnInit()
	{
	}
}
