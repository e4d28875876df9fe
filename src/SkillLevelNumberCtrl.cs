/*
 * Shows or hides one image child, which SkillPageCtrl turns on for open levels that are already
 * cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillLevelNumberCtrl : MonoBehaviour {
    public GameObject _skillLevelOnImage;
    
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetActiveLevelOnImage(bool isON)
    {
        _skillLevelOnImage.SetActive(isON);
    }

}
