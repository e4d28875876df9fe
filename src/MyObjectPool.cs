using System.Collections.Generic;
using UnityEngine;

// 미리 만들어 둔 비활성 오브젝트를 꺼내 쓰고 돌려받는다. 모자라면 더 만든다.
public class MyObjectPool
{
	private GameObject _prefab = null;
	private Transform _parent = null;
	private Queue<GameObject> _objectQueue = new Queue<GameObject>();

	public MyObjectPool(GameObject prefab, int count, Transform parent)
	{
		_prefab = prefab;
		_parent = parent;

		for (int i = 0; i < count; i++)
		{
			PushObject(CreateObject());
		}
	}

	private GameObject CreateObject()
	{
		return Object.Instantiate(_prefab, _parent);
	}

	// 비활성 상태로 준다. 위치를 정하고 SetActive(true)는 받는 쪽이 한다.
	public GameObject PopObject()
	{
		if (_objectQueue.Count == 0)
		{
			PushObject(CreateObject());
		}
		return _objectQueue.Dequeue();
	}

	public void PushObject(GameObject obj)
	{
		obj.SetActive(false);
		_objectQueue.Enqueue(obj);
	}
}
