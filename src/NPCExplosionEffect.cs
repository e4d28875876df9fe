using UnityEngine;

// 풀에서 꺼낸 폭발 이펙트. _lifeTime 이 지나면 InGameMgr 의 풀로 돌아간다.
public class NPCExplosionEffect : MonoBehaviour
{
	public float _lifeTime = 2f;
	private float _timer;

	void OnEnable()
	{
		_timer = _lifeTime;
	}

	void Update()
	{
		_timer -= InGameMgr.instance.GetInGameDeltaTime();
		if (_timer <= 0f)
		{
			InGameMgr.instance.PushExplosionObject(gameObject);
		}
	}
}
