/*
 * A ScrollRect that writes a log line each time its movement is stopped.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyScrollRect : ScrollRect
{
    public override void StopMovement()
    {
        base.StopMovement();
        Debug.Log(" StopMoveMent");
    }
}
