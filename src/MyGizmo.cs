/*
 * Editor-only marker. It draws a sphere of _radius in _color at the object. For an object named
 * FirePosition, it adds a green fan of 19 lines, each 60 units long, at angles −90 to +90 in steps
 * of 10.
 */
using UnityEngine;

public class MyGizmo : MonoBehaviour
{
    public Color _color = Color.yellow;

    public float _radius = 0.2f; //구체의 반지름


    void Start()
    {
        
    }

    void Update()
    {
        
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = _color;

        Gizmos.DrawSphere(transform.position, _radius);

        if(gameObject.name.Equals("FirePosition"))
        {
            Gizmos.color = new Color(0,1,0, 0.8f);
            for (int i = 0; i < 19; i++)
            {
                Vector3 v = MyUtil.RotateVectorYAngle(Vector3.forward * 60f, -90 + (i*10));
                Gizmos.DrawLine(transform.position, transform.position + v);
            }
        }
    }
}
