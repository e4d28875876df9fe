/*
 * Holds Inspector values for a target point and, in the editor, draws it with gizmos: a yellow
 * sphere and a short forward line at its position, plus unit-length blue and red lines for the
 * forward direction turned by _angleStart and by _angleEnd.
 */
using UnityEngine;

public class TargetPointInfo : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position, 0.1f);

        Gizmos.DrawLine(transform.position, transform.position + transform.forward * 0.5f);

        // 회전 시작 각
        Vector3 rotVec = MyUtil.RotateVectorYAngle(transform.forward, _angleStart);
        // Normalizing keeps both angle lines one unit long, whatever length the rotation helper
        // returns.
        rotVec.Normalize();
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(transform.position, transform.position + rotVec);

        // 회전 종료 각
        rotVec = MyUtil.RotateVectorYAngle(transform.forward, _angleEnd);
        rotVec.Normalize();
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + rotVec);
    }

    public float    _speed = 1f;
    public float    _rotationSpeed = 10f;
    public float    _angleStart = 45f;
    public float    _angleEnd = 90f;
    public float    _stayTime = 5f;
}
