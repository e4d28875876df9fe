/*
 * Stateless helpers shared across gameplay code: touch and tween state structs, angle and rotation
 * math, segment and distance tests on the ground plane, a feedback mail launcher and texture
 * preloading. The tween helpers work in pairs. An Init call fills a struct passed by ref, then an
 * Update call runs once per frame with that frame's delta time until the struct's _isChanging flag
 * turns false. The structs are value types owned by the caller, so the same variable must be
 * passed by ref on every frame for progress to persist. The intersection, distance and arrival
 * helpers read only x and z from their Vector3 arguments.
 */
using UnityEngine;
using System;

public static class MyUtil
{
    /// <summary>
    /// One touch sample: id, phase, screen position and elapsed time; Init returns it to id -1 with
    /// phase Began at the origin.
    /// </summary>
    public struct ConvertTouchInfo
    {
        public int _touchID;
        public TouchPhase _phase;

        public Vector2 _position;
        public float _deltaTime;

        public void Init()
        {
            _touchID = -1;
            _phase = TouchPhase.Began;
            _deltaTime = 0f;
            _position = Vector2.zero;
        }
    }
    /// <summary>
    /// Drag-gesture state holding the start point, the previous point and a speed-measurement
    /// window; Init clears counts, ids, coordinates and _speedFlag but leaves the _speed* points
    /// and times holding whatever they had before.
    /// </summary>
    public struct MyTouchInfo
    {
        public int _currentTouchCount;
        public int _touchID;

        public float _startX;
        public float _startY;
        public float _deltaTime;

        public float _beforeX;
        public float _beforeY;

        public bool _speedFlag;
        public Vector2 _speedStartPoint;
        public Vector2 _speedEndPoint;
        public Vector2 _speedBeforePoint;
        public float _speedStartTime;
        public float _speedEndTime;

        public void Init()
        {
            _currentTouchCount = 0;
            _touchID = -1;
            _startX = 0f;
            _startY = 0f;
            _deltaTime = 0f;
            _beforeX = 0f;
            _beforeY = 0f;
            _speedFlag = false;
        }
    }

    /// <summary>
    /// Constant-rate move of _currentV toward _targetV at _speed units per second, filled by
    /// InitValueWithSpeed and advanced by UpdateValueWithSpeed.
    /// </summary>
    public struct ChangeValueWithSpeedInfo
    {
        public bool _isChanging;

        public float _targetV;
        public float _currentV;
        public float _speed;
    }
    /// <summary>
    /// Timed tween from _startV to _targetV over _targetTime seconds, optionally after _delayTime
    /// and with an overshoot shaped by _elasticRatio and _elasticTiming; filled by
    /// InitValueWithTimeRatio, advanced by UpdateValueWithTimeRatio.
    /// </summary>
    public struct ChangeValueWithTimeRatioInfo
    {
        public bool _isChanging;

        public float _startV;
        public float _targetV;
        public float _currentV;
        public float _targetTime;
        public float _currentTime;
        public float _delayTime;
        public float _elasticRatio;
        public float _elasticTiming;
    }

	/// <summary>
	/// Opens the device mail client through a mailto link with a prefilled subject and body. type
	/// indexes the two-entry subject array, so only 0 and 1 are valid and other values throw
	/// IndexOutOfRangeException. The body starts with blank lines for the user's text, followed by
	/// the game version, device model and OS.
	/// </summary>
	public static void GoFeedbackEMail( int type )
	{
		string mail = "support@game-studio.example";
		string[] subject = new string[]{"[Last Arrows] Feedback", "[Last Arrows] Question"};
		string escapedSubject = EscapeURL( subject[ type ] );
		string escapedBody = EscapeURL( "\n\n\n________\nVersion : " + GameVersion._sVersion + "\nDevice Model : " + SystemInfo.deviceModel + "\nDevice OS : " + SystemInfo.operatingSystem + "\n________");
		Application.OpenURL( "mailto:"+mail + "?subject=" + escapedSubject+"&body="+escapedBody);
	}
	private static string EscapeURL( string url )
	{
		return WWW.EscapeURL( url ).Replace("+","%20");
	}

	/// <summary>
	/// Returns false unconditionally, so any branch a caller gates on it is not taken.
	/// </summary>
	public static bool IsIphoneX()
	{
		return false;
	}
	public static int _iPhoneXOffsetY = -60;

    /// <summary>
    /// Folds any value into a 0→1→0 triangle wave per unit interval by doubling the fractional part
    /// and reflecting anything above 1: 0.25 → 0.5, 0.75 → 1.5 → 0.5, 1.5 → 1.0. The int cast
    /// truncates toward zero, so negative input keeps a negative fraction (-0.25 → -0.5) and is
    /// never folded.
    /// </summary>
    public static float GetRotationValue010(float fV)
    {
        fV -= (int)fV;

        fV *= 2f;

        if (fV > 1f)
        {
            fV = 2f - fV;
        }

        return fV;
    }
    /// <summary>
    /// Sawtooth repeating every unit: 2.3 → 0.3; truncation toward zero keeps negatives negative,
    /// -2.3 → -0.3.
    /// </summary>
    public static float GetRepeatValue01(float fV)
    {
        fV -= (int)fV;

        return fV;
    }
    /// <summary>
    /// Quarter-sine ease of a 0..1 ratio, sin(r·π/2): 0 → 0, 0.5 → about 0.707, 1 → 1, fast at the
    /// start and slow at the end; the tween updaters apply it when sinPattern is set.
    /// </summary>
    public static float GetSignPatternValue(float r)
    {
        return Mathf.Sin(r * 0.5f * Mathf.PI);
    }

    /// <summary>
    /// Rotates x and y counterclockwise by angle degrees with the standard 2D rotation matrix and
    /// keeps z: (1,0) at 90 gives about (0,1).
    /// </summary>
    public static Vector3 RotateVectorYAngle_2D(Vector3 vec3, float angle)
    {
        Vector3 ret = vec3;

        float radian = angle * Mathf.Deg2Rad;

        ret.x = vec3.x * Mathf.Cos(radian) - vec3.y * Mathf.Sin(radian);
        ret.y = vec3.x * Mathf.Sin(radian) + vec3.y * Mathf.Cos(radian);

        return ret;
    }
    /// <summary>
    /// Rotates in the x,z plane by (360 - angle) degrees, the same turn as Unity's positive yaw:
    /// (0,0,1) at 90 uses 270°, where cos is 0 and sin is -1, giving x = 1, z = 0, so (1,0,0). A
    /// zero angle skips the trig and returns the input unchanged.
    /// </summary>
    public static Vector3 RotateVectorYAngle(Vector3 vec3, float angle)
    {
        Vector3 ret = vec3;

        if (angle != 0f)
        {
            float radian = (360f - angle) * Mathf.Deg2Rad;

            ret.x = vec3.x * Mathf.Cos(radian) - vec3.z * Mathf.Sin(radian);
            ret.z = vec3.x * Mathf.Sin(radian) + vec3.z * Mathf.Cos(radian);
        }

        return ret;
    }
    /// <summary>
    /// Turns v around center by translating to center-relative coordinates, rotating and
    /// translating back; y is subtracted and re-added, so v.y is preserved.
    /// </summary>
    public static Vector3 RotateVectorYAngleWithCenter(Vector3 center, Vector3 v, float angle)
    {
        Vector3 ret = v - center;

        ret = RotateVectorYAngle(ret, angle);

        ret += center;

        return ret;
    }

    public static float GetAngle(float x, float y)
    {
        return Get2DAngleFromVector(new Vector2(x, y));
    }
    /// <summary>
    /// Angle of vec2 from +y in 0..360, growing clockwise. Vector2.Angle gives the unsigned 0..180
    /// gap. The cross product's z equals -x, so vectors left of up are mapped to 360 - angle: (1,0)
    /// → 90 and (-1,0) → 270. A zero vector returns 0.
    /// </summary>
    public static float Get2DAngleFromVector(Vector2 vec2)
    {
        if (vec2 == Vector2.zero)
        {
            return 0f;
        }

        float angle = Vector2.Angle(Vector2.up, vec2);

        if (Vector3.Cross(Vector2.up, vec2).z > 0)
        {
            angle = 360f - angle;
        }

        return angle;
    }
    /// <summary>
    /// Drops z and measures in the x,y plane.
    /// </summary>
    public static float Get2DAngleFromVector(Vector3 vec3)
    {
        Vector2 vec2 = new Vector2(vec3.x, vec3.y);

        return Get2DAngleFromVector(vec2);
    }
    public static float Get2DAngleFromVector(Vector3 centerVec3, Vector3 targetVec3)
    {
        return Get2DAngleFromVector(targetVec3 - centerVec3);
    }


    /// <summary>
    /// Same convention on the ground plane with z standing in for +y: (0,0,1) → 0 and (1,0,0) → 90,
    /// matching the turn direction of RotateVectorYAngle.
    /// </summary>
    public static float Get2DAngleFromVectorXZ(Vector3 vec3)
    {
        Vector2 vec2 = new Vector2(vec3.x, vec3.z);

        return Get2DAngleFromVector(vec2);
    }
    public static float Get2DAngleFromVectorXZ(Vector3 centerVec3, Vector3 targetVec3)
    {
        return Get2DAngleFromVectorXZ(targetVec3 - centerVec3);
    }

    // velocityEAngle will be a culuativa value. ( targetEAngle > 0. )
    public static bool Rotation2D(ref Transform tr, float targetEAngle, float velocityEAngle)
    {
        // Steps tr's yaw toward targetEAngle and clamps it so it never passes the target.
        // eulerAngles.y reads in 0..360, so the target is shifted by 360 on the side the rotation
        // moves toward. Example: current 350, target 10, velocity +5 shifts the target to 370, and
        // the step lands on 355.
        float currentEuleryAngleY = tr.rotation.eulerAngles.y;

        float newEuleryAngleY = currentEuleryAngleY + velocityEAngle;

        if (velocityEAngle != 0f)
        {
            if (velocityEAngle < 0f)
            {
                if (targetEAngle > currentEuleryAngleY)
                {
                    targetEAngle -= 360f;
                }

                if (newEuleryAngleY < targetEAngle)
                {
                    newEuleryAngleY = targetEAngle;
                }
            }
            else if (velocityEAngle > 0f)
            {
                if (targetEAngle < currentEuleryAngleY)
                {
                    targetEAngle += 360f;
                }

                if (newEuleryAngleY > targetEAngle)
                {
                    newEuleryAngleY = targetEAngle;
                }
            }

            // Quaternion.Euler with only a y component discards any x or z tilt tr had.
            tr.rotation = Quaternion.Euler(Vector3.up * newEuleryAngleY);
        }

        // True only when the step landed exactly on the possibly shifted target, which the clamp
        // guarantees; with zero velocity it is true only if the current yaw already equals
        // targetEAngle.
        if (newEuleryAngleY == targetEAngle)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sign of v as -1, 0 or 1.
    /// </summary>
    public static float GetNomalizeV(float v)
    {
        if (v < 0)
        {
            return -1f;
        }
        else if (v == 0)
        {
            return 0f;
        }

        return 1f;
    }

    /// <summary>
    /// Counts decimal digits by dividing by 10 until zero, ignoring sign: -120 → 3 and 0 → 1.
    /// int.MinValue stays negative after negation, so the loop never runs and the result is 1.
    /// </summary>
    public static int GetNumberLength(int num)
    {
        int length = 1;

        if (num < 0)
        {
            num *= -1;
        }

        for (int origin = num / 10; origin > 0; origin = origin / 10)
        {
            length++;
        }

        return length;
    }


    /// <summary>
    /// Signed shortest turn in degrees: current 350, target 10 gives -340, which wraps by +360 to
    /// 20. Only one wrap is applied, so a raw difference of 600 becomes 240.
    /// </summary>
    public static float GetVelocityFasterToTarget(float currentAngle, float targetAngle)
    {
        float reAngle = targetAngle - currentAngle;

        if (reAngle == 0f)
        {
            return 0f;
        }

        if (Mathf.Abs(reAngle) > 180f)
        {
            reAngle += (-1f) * GetNomalizeV(reAngle) * 360f;
        }

        return reAngle;
    }

    /// <summary>
    /// Arms the struct with _currentV at startV and the clock at 0. An elasticR of 0 selects the
    /// plain tween and any other value the overshoot tween, where elasticTiming is the fraction of
    /// targetTime spent reaching the overshoot point.
    /// </summary>
    public static void InitValueWithTimeRatio(ref ChangeValueWithTimeRatioInfo stInfo, float startV, float targetV, float targetTime, float delayTime = 0f, float elasticR = 0f, float elasticTiming = 0f)
    {
        stInfo._isChanging = true;

        stInfo._startV = startV;

        stInfo._targetV = targetV;

        stInfo._currentV = startV;

        stInfo._targetTime = targetTime;

        stInfo._currentTime = 0f;

        stInfo._delayTime = delayTime;

        stInfo._elasticRatio = elasticR;
        stInfo._elasticTiming = elasticTiming;
    }

    /// <summary>
    /// Burns down any delay first, and when it runs out mid-frame only the leftover time is
    /// applied: delay 0.05 with deltaTime 0.1 leaves 0.05 to advance. A frame spent wholly in
    /// delay, or a deltaTime of 0, leaves the value and _isChanging untouched.
    /// </summary>
    public static void UpdateValueWithTimeRatio(ref ChangeValueWithTimeRatioInfo stInfo, float deltaTime, bool sinPattern = false)
    {
        if (stInfo._delayTime > 0f)
        {
            stInfo._delayTime -= deltaTime;

            if (stInfo._delayTime < 0f)
            {
                deltaTime += stInfo._delayTime;
                stInfo._delayTime = 0f;
            }
            else
            {
                deltaTime = 0f;
            }
        }

        if (deltaTime > 0f)
        {
            // Exact comparison with zero, so any non-zero ratio, negative ones included, takes the
            // elastic path.
            if (stInfo._elasticRatio == 0f)
            {
                stInfo._isChanging = MyUtil.UpdateValueWithTimeRatio(stInfo._startV, stInfo._targetV, ref stInfo._currentV, stInfo._targetTime, ref stInfo._currentTime, deltaTime, sinPattern);
            }
            else
            {
                stInfo._isChanging = MyUtil.UpdateValueWithTimeRatio_Ela(stInfo._startV, stInfo._targetV, ref stInfo._currentV, stInfo._targetTime, ref stInfo._currentTime, deltaTime, stInfo._elasticRatio, stInfo._elasticTiming, sinPattern);
            }
        }
    }

    /// <summary>
    /// Interpolates by the elapsed fraction of targetTime: start 0, target 10, targetTime 2, after
    /// 0.5 s the ratio is 0.25, so currentV is 2.5 linear or about 3.83 eased. currentTime is
    /// clamped to targetTime so the last frame lands exactly on targetV and returns false. A
    /// targetTime of 0 gives 0/0, so currentV becomes NaN while the method returns false.
    /// </summary>
    public static bool UpdateValueWithTimeRatio(float startV, float targetV, ref float currentV, float targetTime, ref float currentTime, float deltaTime, bool sinPattern = false)
    {
        // 시간
        currentTime += deltaTime;
        if (currentTime >= targetTime)
        {
            currentTime = targetTime;
        }

        // 경과 시간 비율
        float changeRatio = currentTime / targetTime;

        if (sinPattern)
        { // 사인 값으로 바꿈.
            changeRatio = MyUtil.GetSignPatternValue(changeRatio);
        }

        // 값 변경.
        currentV = startV + (targetV - startV) * changeRatio;

        // 치환 완료 여부.
        if (currentTime == targetTime)
        {
            return false;
        }

        return true;
    }

    public static bool UpdateValueWithTimeRatio_Ela(float startV, float targetV, ref float currentV, float targetTime, ref float currentTime, float deltaTime, float elasticRatio, float elasticTiming, bool sinPattern = false)
    { // 탄력있게.
        // Two-leg tween through the overshoot point averageV: startV to averageV over the first
        // elasticTiming fraction, then averageV to targetV. A positive ratio overshoots past the
        // target, a negative one first pulls back behind the start, and an equal start and target
        // bounce by elasticRatio itself. Example: start 0, target 10, ratio 0.2, timing 0.7 gives
        // averageV 12; at half time the value is 12·0.5/0.7 ≈ 8.57.
        currentTime += deltaTime;
        if (currentTime >= targetTime)
        {
            currentTime = targetTime;
        }

        float ratio = currentTime / targetTime;
        float timing = elasticTiming;
        float elasticV = Mathf.Abs(elasticRatio);
        float averageV = 0f;

        if (startV == targetV)
        {
            averageV = startV + elasticRatio;
        }
        else if (elasticRatio > 0f)
        {
            averageV = startV + (targetV - startV) * (1f + elasticV);
        }
        else
        {
            averageV = startV - (targetV - startV) * elasticV;
        }

        if (ratio <= timing)
        {
            float tr = ratio / timing;

            if (sinPattern)
            {
                tr = MyUtil.GetSignPatternValue(tr);
            }

            currentV = startV + (averageV - startV) * tr;
        }
        else
        {
            float tr = (ratio - timing) / (1f - timing);

            if (sinPattern)
            {
                tr = MyUtil.GetSignPatternValue(tr);
            }

            currentV = averageV + (targetV - averageV) * tr;
        }

        // 치환 완료 여부.
        if (currentTime == targetTime)
        {
            // Forcing targetV here makes the end value exact even when elasticTiming is 1 or more,
            // where the first leg runs to the end and would stop at averageV.
            currentV = targetV;
            return false;
        }

        return true;
    }

    // --SpeedPattern
    public static void InitValueWithSpeed(ref ChangeValueWithSpeedInfo stInfo, float startV, float targetV, float speed)
    {
        // No direction is stored; UpdateValueWithSpeed works it out again on each call from the
        // current and target values.
        stInfo._isChanging = true;
        stInfo._currentV = startV;


        stInfo._targetV = targetV;
        stInfo._speed = speed;
    }

    /// <summary>
    /// Stores each call's result in _isChanging so callers can poll the struct.
    /// </summary>
    public static void UpdateValueWithSpeed(ref ChangeValueWithSpeedInfo stInfo, float deltaTime)
    {
        stInfo._isChanging = MyUtil.UpdateValueWithSpeed(stInfo._targetV, ref stInfo._currentV, stInfo._speed, deltaTime);
    }

    /// <summary>
    /// Moves by speed·deltaTime and clamps at the target: current 0, target 1, speed 4, deltaTime
    /// 0.3 gives 1.2, clamped to 1, returning false. Because the direction is recomputed on every
    /// call, changing targetV mid-move reverses it. A speed of zero or below never reaches the
    /// target, so the method keeps returning true.
    /// </summary>
    public static bool UpdateValueWithSpeed(float targetV, ref float currentV, float speed, float deltaTime)
    {
        float vSign = 1f;

        if (targetV < currentV)
        {
            vSign = -1f;
        }

        currentV = currentV + vSign * speed * deltaTime;

        if (vSign == 1f)
        {
            if (currentV > targetV)
            {
                currentV = targetV;
            }
        }
        else if (vSign == -1f)
        {
            if (currentV < targetV)
            {
                currentV = targetV;
            }
        }

        // 치환 완료 여부.
        if (currentV == targetV)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Foot of the perpendicular from center onto the infinite line through start and end in x,z,
    /// keeping end.y. Axis-aligned lines use the direct branches. Example: start (0,0), end (2,2),
    /// center (2,0) give gradient 1 and x = (0 - 0 + 2 + 0)/2 = 1, z = 1, so (1,1). Coincident
    /// start and end return start.
    /// </summary>
    public static Vector3 GetCrossIntersectionPoint(Vector3 start, Vector3 end, Vector3 center)
    {
        Vector3 ret = end;
        float gradient = 0f;
        float gradient2 = 0f;

        if (start.x == end.x && start.z == end.z)
        {
            return start;
        }

        gradient = (end.z - start.z) / (end.x - start.x);
        gradient2 = gradient * gradient;

        if (start.x == end.x)
        {
            ret.x = start.x;
            ret.z = center.z;
        }
        else if (start.z == end.z)
        {
            ret.x = center.x;
            ret.z = start.z;
        }
        else
        {
            ret.x = ((gradient2) * start.x - gradient * start.z + center.x + gradient * center.z) / (gradient2 + 1f);
            ret.z = gradient * (ret.x - start.x) + start.z;
        }

        return ret;
    }

    /// <summary>
    /// True when segments ab and cd properly cross in x,z: each product checks that one segment's
    /// endpoints lie on opposite sides of the other. Both products must be strictly negative, so
    /// touching at an endpoint or collinear overlap returns false.
    /// </summary>
    public static bool GetCross(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        Vector2 ap = new Vector2(a.x, a.z);
        Vector2 bp = new Vector2(b.x, b.z);
        Vector2 cp = new Vector2(c.x, c.z);
        Vector2 dp = new Vector2(d.x, d.z);

        float a1 = (bp.x - ap.x) * (cp.y - ap.y) - (cp.x - ap.x) * (bp.y - ap.y);
        float a2 = (bp.x - ap.x) * (dp.y - ap.y) - (dp.x - ap.x) * (bp.y - ap.y);
        float b1 = (dp.x - cp.x) * (ap.y - cp.y) - (ap.x - cp.x) * (dp.y - cp.y);
        float b2 = (dp.x - cp.x) * (bp.y - cp.y) - (bp.x - cp.x) * (dp.y - cp.y);

        if ((a1 * a2) < 0f && (b1 * b2) < 0f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Intersects the infinite lines A1A2 and B1B2 in x,z; r is the parameter along A, so r within
    /// 0..1 lies between A1 and A2. Parallel or collinear lines give a zero denominator and return
    /// A2; y always comes from A2.
    /// </summary>
    public static Vector3 GetIntersection(Vector3 A1, Vector3 A2, Vector3 B1, Vector3 B2)
    {
        Vector3 ret = A2;
        float r;

        float denominator = ((B2.z - B1.z) * (A2.x - A1.x) - (B2.x - B1.x) * (A2.z - A1.z));
        // ratio
        float numerator = ((B2.x - B1.x) * (A1.z - B1.z) - (B2.z - B1.z) * (A1.x - B1.x));

        if (denominator == 0)
        {
            return ret;
        }


        r = numerator / denominator;

        ret.x = A1.x + r * (A2.x - A1.x);
        ret.z = A1.z + r * (A2.z - A1.z);

        return ret;
    }

    /// <summary>
    /// Compares the squared x,z distance with distance² to avoid a square root; the boundary counts
    /// as inside.
    /// </summary>
    public static bool GetInDistance(Vector3 a, Vector3 b, float distance)
    {
        if (GetDistance_noSQRT(new Vector2(a.x, a.z), new Vector2(b.x, b.z)) <= distance * distance)
        {
            return true;
        }
        return false;
    }

    // NO SQRT !
    public static float GetDistance_noSQRT(Vector2 a, Vector2 b)
    {
        float deltaX = a.x - b.x;
        float deltaY = a.y - b.y;

        return deltaX * deltaX + deltaY * deltaY;
    }

    /// <summary>
    /// isSimple tests a square of half-width distance around target, which also accepts corners up
    /// to distance·√2 away; otherwise a circular x,z distance is used. Both include the boundary.
    /// </summary>
    public static bool CheckArrive(Vector3 position, Vector3 target, float distance, bool isSimple = true)
    {
        if (isSimple)
        {
            if (Mathf.Abs(position.x - target.x) <= distance && Mathf.Abs(position.z - target.z) <= distance)
            {
                return true;
            }
        }
        else
        {
            Vector2 positionV = new Vector2(position.x, position.z);
            Vector2 targetV = new Vector2(target.x, target.z);
            if (Vector2.Distance(positionV, targetV) <= distance)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The ray starts one unit above myPosition but keeps the direction from myPosition to
    /// targetPosition. True means any collider within sight on the masked layers was hit, reported
    /// in hit; -1 enables every layer.
    /// </summary>
    public static bool CheckRaycast(Vector3 myPosition, Vector3 targetPosition, float sight, out RaycastHit hit, int mask = -1)
    {
        Vector3 direction = targetPosition - myPosition;

        if (Physics.Raycast(myPosition + Vector3.up, direction.normalized, out hit, sight, mask))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Visits every Renderer under tarObj, inactive ones included, and reads mainTexture on each
    /// shared material; the value is discarded, since only the access matters. Any exception from
    /// the read is swallowed so that one material cannot stop the walk.
    /// </summary>
    public static void PreloadTexture(GameObject tarObj)
    {
        Renderer[] rendArr = tarObj.GetComponentsInChildren<Renderer>(true);

        for (int i = 0; i < rendArr.Length; i++)
        {
            Renderer child = rendArr[i];

            if (child.sharedMaterials == null || child.sharedMaterials.Length <= 0)
            {
                continue;
            }

            for (int j = 0; j < child.sharedMaterials.Length; j++)
            {
                Material mat = child.sharedMaterials[j];

                if (mat != null)
                {
                    try
                    {
                        Texture temp = mat.mainTexture;
                    }
                    catch { }
                }
            }
        }
    }
}
