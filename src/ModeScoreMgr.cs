/*
 * Shows a floating score label at a hit position. CreateScore takes a label from the pool (last
 * in, first out) or clones _scoreObject under this transform, then sets the text and starts
 * MoveScore. MoveScore raises the label one unit over _scoreShowTime using Time.deltaTime rather
 * than the in-game delta. At the end it hides the label and returns it to the pool for the next
 * hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 모드 씬 관리의 공통 부분: 맞힌 점수를 떠오르는 글자로 보여준다 (방어 모드, 사격장 모드)
public class ModeScoreMgr : MonoBehaviour
{
	public GameObject _scoreObject;             // 점수 표시 원본 (Text)

	public float _scoreShowTime = 1f;

	private List<GameObject> _scorePool = new List<GameObject>();

	// 맞힌 점수 표시 (TargetBoardCtrl, NPCCtrl)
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
		// Example: score 10 with hitCount 3 shows "+10 x3"; a hitCount of 1 or less shows "+10".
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
