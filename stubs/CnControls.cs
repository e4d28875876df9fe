// Stand-in for the on-screen joystick plug-in CnControls: the axes and isJoystickUIOn are set by the host
// (SetStick / ReleaseStick, the on-screen stick's part); SetDrawOn keeps the flag.
using System;

namespace CnControls
{
	public static class CnInputManager
	{
		public static bool isJoystickUIOn;

		static float _horizontal;
		static float _vertical;
		static bool _drawOn;

		public static float GetAxis(string axisName)
		{
			if (axisName == "Horizontal")
				return _horizontal;
			if (axisName == "Vertical")
				return _vertical;
			return 0f;
		}

		public static void SetDrawOn(bool on)
		{
			_drawOn = on;
		}

		// host: the stick is held at (x, y), each -1..1
		public static void SetStick(float x, float y)
		{
			_horizontal = x;
			_vertical = y;
			isJoystickUIOn = true;
		}

		// host: the stick is let go
		public static void ReleaseStick()
		{
			_horizontal = 0f;
			_vertical = 0f;
			isJoystickUIOn = false;
		}
	}
}
