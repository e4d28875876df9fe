/*
 * Sizes and fills one gauge line on the skill page: SetHeight changes only the background's height
 * and keeps its width, and SetGaugeFillRatio hands a 0..1 fill straight to the gauge Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillLevelLineCtrl : MonoBehaviour {
    public GameObject _bgImageObject;
    RectTransform _bgImageObjectRT;

    public GameObject _gaugeImageObject;
    Image _gaugeImage;

	// Use this for initialization
	void Awake () {
        _bgImageObjectRT = _bgImageObject.GetComponent<RectTransform>();
        _gaugeImage = _gaugeImageObject.GetComponent<Image>();
	}
	
	void Start () {
		
	}

    void Update()
    {

    }

    public void SetHeight(float h)
    {
        _bgImageObjectRT.sizeDelta = new Vector2(_bgImageObjectRT.sizeDelta.x, h);
    }

    public void SetGaugeFillRatio(float r)
    {
        _gaugeImage.fillAmount = r;
    }
}
