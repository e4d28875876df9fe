/*
 * Scores arrows that hit a paper target. When an arrow-tagged collider enters the trigger, it
 * counts the hit and finds where the arrow's path from its start point crosses the board's
 * horizontal line. The distance of that point from the board center becomes a score. The score
 * times the arrow's hit count is added to the mode score and shown as a popup. Depending on the
 * arrow's penetration check, the arrow is either stuck to the board or the single broken decal
 * moves to the hit point, and the camera shakes in both cases.
 */
using UnityEngine;

public class TargetBoardCtrl : MonoBehaviour
{
    /// <summary>
    /// Ascending radii from the center for the five scoring rings; GetScoreWithDistance stops at
    /// the first radius not smaller than the distance.
    /// </summary>
    public static float[]	    _scoreDistance = new float[] { 0.138f, 0.263f, 0.397f, 0.511f, 0.644f };

    public GameObject           _brokenDecal = null;   // 관통하지 못할 경우 종이 과녁 파괴 데칼

    // Use this for initialization
    void Start()
    {
        _brokenDecal.SetActive(false);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public int GetScoreWithDistance(float distance)
    {
        int totalScore = 80;
        int scoreStep = totalScore / _scoreDistance.Length;
        int score = 5;

        // With 80 and 5 rings the step is 16: distances up to 0.138 give 800, distances above
        // 0.263 and up to 0.397 give 480, and beyond 0.644 the fallback of 5 gives 50.
        for (int distIdx = 0; distIdx < _scoreDistance.Length; ++distIdx)
        {
            // 중심에서부터 순차 비교
            if (distance <= _scoreDistance[distIdx])
            {
                score = totalScore - (scoreStep * distIdx);
                break;
            }
        }

        return score * 10;
    }

    public void OnTriggerEnter(Collider coll)
    {
        if (coll.gameObject.tag.Equals(Enums.StaticObjectTag.ARROW))
        {
            ArrowCtrl arrowCtrl = coll.gameObject.GetComponent<ArrowCtrl>();

            arrowCtrl.AddHitCount();

            Vector3 boardLine = new Vector3(1, 0, 0);
            boardLine = MyUtil.RotateVectorYAngle(boardLine, transform.rotation.eulerAngles.y - 180.0f);

            Vector3 hitPoint = MyUtil.GetIntersection(arrowCtrl.GetStartPoint(), arrowCtrl.GetCurrentPosition(), transform.position, transform.position + boardLine);

            float dist = Vector3.Distance(hitPoint, transform.position);

            // 중심으로부터의 거리에 따라 점수 계산
            int score = GetScoreWithDistance(dist);

            // 히트 카운트 배수 적용 하여 인게임 정보에 등록
            InGameMgr.instance.AddModeScore(score * arrowCtrl.GetHitCount());

            TargetRangeMgr.instance.CreateScore(transform.position + new Vector3(0, 1.0f, 0.5f), score, arrowCtrl.GetHitCount());

            if (arrowCtrl.IsMaxWithAddPenetrateCount() == true)
            {
                arrowCtrl.HoldToCollisionPosition();

                arrowCtrl.ChangePositionToTargetBox(transform.position, transform.rotation.eulerAngles.y);

                coll.gameObject.transform.SetParent(transform);
                InGameMgr.instance.DistroyLiveArrow(coll.gameObject, false);

                SoundMgr.Instance.PlayFX(SoundMgr.FXChannel.HIT_WOOD, 1.0f);
            }
            else
            {
                // 관통에 실패했을 경우 종이 과녁 파괴 데칼 세팅
                _brokenDecal.SetActive(true);
                _brokenDecal.transform.position = hitPoint;

                SoundMgr.Instance.PlayFX(SoundMgr.FXChannel.HIT_BOARD, 1.0f);
            }

            InGameMgr.instance._cameraMgr.SetShake(
                0.2f, 8, 0.008f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
        }
    }
}
