/*
 * Keeps the wife character's animator and ground shadow. Pause freezes the animation, and Resume
 * sets its speed to 1 regardless of the speed before. Showing the shadow moves it 0.1 units above
 * the character.
 */
using UnityEngine;

// 지켜야 할 아내. NPC 가 닿으면 NPCActionCtrl 이 InGameMgr.SetWifeDamaged 를 부른다.
public class WifeCtrl : MonoBehaviour
{
	public GameObject _underShadow;
	private Animator _animator;

	void Awake()
	{
		_animator = GetComponentInChildren<Animator>();
	}

	public void SetActiveUnderShadow(bool active)
	{
		_underShadow.SetActive(active);
		if (active)
		{
			_underShadow.transform.position = new Vector3(transform.position.x, transform.position.y + 0.1f, transform.position.z);
		}
	}

	public void Pause()
	{
		if (_animator != null)
		{
			_animator.speed = 0f;
		}
	}

	public void Resume()
	{
		if (_animator != null)
		{
			_animator.speed = 1f;
		}
	}

	public Vector3 GetPosition()
	{
		return transform.position;
	}
}
