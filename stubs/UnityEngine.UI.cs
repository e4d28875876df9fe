// Stand-in for Unity's UI components (UnityEngine.UI, with UIBehaviour of UnityEngine.EventSystems):
// Graphic, MaskableGraphic, Image, Text, Selectable, Slider, Toggle, ScrollRect, CanvasScaler keep their state;
// nothing draws and no UI event is raised; a ScrollRect alone follows a touch drag with its content. They are
// MonoBehaviours as in Unity, so Instantiate copies their [SerializeField] state.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] bool m_PreserveAspect;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }

		// clamped to 0..1 as in Unity
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Math.Max(0f, Math.Min(1f, value)); } }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Font m_Font;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

		public Font font { get { return m_Font; } set { m_Font = value; } }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
	}

	public class Slider : Selectable
	{
		[SerializeField] float m_MinValue = 0f;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] float m_Value = 0f;

		// clamped to minValue..maxValue as in Unity
		public virtual float value { get { return m_Value; } set { m_Value = Clamp(value); } }

		float Clamp(float v)
		{
			return Math.Max(m_MinValue, Math.Min(m_MaxValue, v));
		}
	}

	public class Toggle : Selectable
	{
		[SerializeField] bool m_IsOn;

		public bool isOn { get { return m_IsOn; } set { m_IsOn = value; } }
	}

	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		bool m_Dragging;
		Vector2 m_LastPoint;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }

		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }

		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }

		public virtual void StopMovement()
		{
		}

		// The drag the event system hands a scroll view: a touch that begins over the view moves the content with the
		// finger along the enabled axes. The content starts with its top-left on the view's, so it moves left (x) and up
		// (y) by at most how much larger than the view it is.
		void Update()
		{
			if (m_Content == null || Input.touchCount == 0)
				return;
			Touch touch = Input.GetTouch(0);
			RectTransform view = GetComponent<RectTransform>();
			if (touch.phase == TouchPhase.Began)
				m_Dragging = RectTransformUtility.RectangleContainsScreenPoint(view, touch.position, null);
			else if (m_Dragging)
			{
				Vector3 pos = m_Content.anchoredPosition3D;
				if (m_Horizontal)
					pos.x = Mathf.Clamp(pos.x + touch.position.x - m_LastPoint.x, Math.Min(0f, view.rect.width - m_Content.rect.width), 0f);
				if (m_Vertical)
					pos.y = Mathf.Clamp(pos.y + touch.position.y - m_LastPoint.y, 0f, Math.Max(0f, m_Content.rect.height - view.rect.height));
				m_Content.anchoredPosition3D = pos;
			}
			m_LastPoint = touch.position;
			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				m_Dragging = false;
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
		[SerializeField] float m_MatchWidthOrHeight = 0f;

		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }

		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
	}
}
