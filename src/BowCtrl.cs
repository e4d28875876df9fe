/*
 * The bow in the archer's hand, in game and in the main menu. The string's nocking point
 * (_lineCenter) follows the drawing hand; how far it is pulled from its rest point sets the draw
 * blend that bends the limbs through the bow's Animator.
 */
using UnityEngine;

public class BowCtrl : MonoBehaviour
{
	public GameObject _lineCenter;          //시위 중심 (화살 거는 곳)
	public Animator _bowAnimator;
	public float _maxDrawLength = 0.6f;     //이만큼 당기면 최대로 휨

	Vector3 _lineCenterLocalPosition;

	void Awake()
	{
		_lineCenterLocalPosition = _lineCenter.transform.localPosition;
	}

	public Vector3 GetLineCenterPosition()
	{
		return _lineCenter.transform.position;
	}

	public void SetLineCenterPosition(Vector3 position)
	{
		_lineCenter.transform.position = position;
	}

	public void RecoverLineCenterLocalPosition()
	{
		_lineCenter.transform.localPosition = _lineCenterLocalPosition;
	}

	//당긴 거리로 활 휘는 정도 계산
	public void BlendDrawAnimation()
	{
		float blend = Vector3.Distance(_lineCenter.transform.localPosition, _lineCenterLocalPosition) / _maxDrawLength;
		if (blend > 1.0f)
		{
			blend = 1.0f;
		}

		SetDrawBlendFloat(blend);
	}

	public void SetDrawBlendFloat(float blend)
	{
		_bowAnimator.SetFloat("fDraw", blend);
	}
}
