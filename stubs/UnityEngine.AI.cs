// Stand-in for Unity's navigation (UnityEngine.AI): NavMeshAgent has no mesh. Each frame (Engine.NavigationStep)
// an enabled agent on an active object that has a destination and is not stopped moves its transform in a
// straight line toward the destination at `speed`, stops `stoppingDistance` short of it, and turns its yaw
// toward the movement at `angularSpeed` degrees per second. `acceleration` is kept but not simulated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.AI
{
	public sealed class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float acceleration = 8f;
		public float stoppingDistance = 0f;

		[NonSerialized] Vector3 _destination;
		[NonSerialized] bool _hasPath;
		[NonSerialized] bool _isStopped;
		[NonSerialized] Vector3 _velocity;

		static NavMeshAgent()
		{
			Engine.NavigationStep += Step;
		}

		public bool isStopped { get { return _isStopped; } set { _isStopped = value; if (value) _velocity = Vector3.zero; } }

		public Vector3 velocity { get { return _velocity; } set { _velocity = value; } }

		// straight-line distance to the destination; 0 with no path
		public bool SetDestination(Vector3 target)
		{
			_destination = target;
			_hasPath = true;
			return true;
		}

		public bool Warp(Vector3 newPosition)
		{
			transform.position = newPosition;
			_velocity = Vector3.zero;
			return true;
		}

		static void Step(float dt)
		{
			List<NavMeshAgent> agents = new List<NavMeshAgent>(Engine.FindActive<NavMeshAgent>());
			foreach (NavMeshAgent agent in agents)
			{
				if (agent != null)
					agent.Move(dt);
			}
		}

		void Move(float dt)
		{
			if (!_hasPath || _isStopped || dt <= 0f)
			{
				_velocity = Vector3.zero;
				return;
			}
			Vector3 pos = transform.position;
			Vector3 toTarget = _destination - pos;
			float dist = Length(toTarget);
			float travel = Math.Min(speed * dt, dist - stoppingDistance);
			if (travel <= 0f)
			{
				_velocity = Vector3.zero;
				return;
			}
			Vector3 dir = toTarget * (1f / dist);
			transform.position = pos + dir * travel;
			_velocity = dir * (travel / dt);

			if (dir.x != 0f || dir.z != 0f)
			{
				Vector3 euler = transform.eulerAngles;
				float targetYaw = (float)(Math.Atan2(dir.x, dir.z) * 180.0 / Math.PI);
				float delta = (float)(((targetYaw - euler.y) % 360.0 + 540.0) % 360.0 - 180.0);
				float maxTurn = angularSpeed * dt;
				delta = Math.Max(-maxTurn, Math.Min(maxTurn, delta));
				transform.rotation = Quaternion.Euler(euler.x, euler.y + delta, euler.z);
			}
		}

		static float Length(Vector3 v)
		{
			return (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
		}
	}
}
