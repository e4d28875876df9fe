/*
 * Holds an ordered sprite list and returns a sprite by index, giving the first sprite for any
 * negative or too-large index; IconCount exposes the list length.
 */
using UnityEngine;

public class IconListCtrl : MonoBehaviour {

    public Sprite[] _iconSpiriteArr;

    // Use this for initialization
    void Start () {		
	}
	
	// Update is called once per frame
	void Update () {		
	}

    public Sprite GetIconSprite(int iconId)
    {
        if (iconId < 0 || iconId >= _iconSpiriteArr.Length)
        {
            return _iconSpiriteArr[0];
        }
        return _iconSpiriteArr[iconId];
    }

    public int IconCount()
    {
        return _iconSpiriteArr.Length;
    }
}
