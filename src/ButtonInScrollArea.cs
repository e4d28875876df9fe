/*
 * Base for buttons in a scroll area; subclasses override the empty hooks and read the stored
 * index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonInScrollArea : MonoBehaviour {
	protected int			_buttonIdx	;
	
	public virtual void	Reset(int changeIdx)
	{
		
	}

	public virtual void	UpdatePositionFromScreenCenter(float offset)
	{

	}
	
	public int GetButtonPositionIdx()
	{
		return _buttonIdx;
	}

}
