using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 사격장 모드 씬 관리: 과녁 점수 표시
public class TargetRangeMgr : MonoBehaviour
{
	public static TargetRangeMgr instance = null;

	public GameObject _scoreObject;             // 점수 표시 원본 (Text)

	public float _scoreShowTime = 1f;

	private List<GameObject> _scorePool = new List<GameObject>();

	void Awake()
	{
		instance = this;

		_scoreObject.SetActive(false);
	}

	// 과녁에 맞은 점수 표시 (TargetBoardCtrl)
	public void CreateScore(Vector3 position, int score, int hitCount)
	{
		GameObject scoreObj;
		if (_scorePool.Count > 0)
		{
			scoreObj = _scorePool[_scorePool.Count - 1];
			_scorePool.RemoveAt(_scorePool.Count - 1);
		}
		else
		{
			scoreObj = Instantiate(_scoreObject, transform);
		}

		Text scoreText = scoreObj.GetComponent<Text>();
		if (hitCount > 1)
		{
			scoreText.text = string.Format("+{0} x{1}", score, hitCount);
		}
		else
		{
			scoreText.text = string.Format("+{0}", score);
		}

		scoreObj.transform.position = position;
		scoreObj.SetActive(true);
		StartCoroutine(MoveScore(scoreObj, position));
	}

	IEnumerator MoveScore(GameObject scoreObj, Vector3 position)
	{
		float time = 0f;
		while (time < _scoreShowTime)
		{
			time += Time.deltaTime;
			scoreObj.transform.position = position + Vector3.up * (time / _scoreShowTime);
			yield return null;
		}

		scoreObj.SetActive(false);
		_scorePool.Add(scoreObj);
	}
}
