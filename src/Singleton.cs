using UnityEngine;

// 씬에 하나만 있는 매니저의 기반. 처음 찾을 때 없으면 만들고, 씬이 바뀌어도 남는다.
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance = null;

	protected static T mInstance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = GameObject.Find(typeof(T).Name);
				if (go != null)
				{
					_instance = go.GetComponent<T>();
				}
				if (_instance == null)
				{
					go = new GameObject(typeof(T).Name);
					_instance = go.AddComponent<T>();
				}
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
		set { _instance = value; }
	}

	public static T Instance => mInstance;
}
