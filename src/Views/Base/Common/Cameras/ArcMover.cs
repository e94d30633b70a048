/*
 * Keeps an angle on a half-ellipse and turns it into a local offset from a center. The hard range
 * cuts CutPart of π evenly off both ends, and a narrower soft band inside it cuts a further
 * SpringPart. A move may leave the soft band, but it then sets a spring target that pulls the
 * angle back. Callers apply offsets through CalculateMove and call UpdateMomentumAndSpring each
 * frame; a pending spring takes priority over momentum, which decays until it falls below 0.01.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Cameras
{
	[Serializable]
	public class ArcMover
	{
		public const float ArcMaxAngle = Mathf.PI;

		public float SpringStrength = 10f;

		[Range(0.0f, 1.0f)]
		public float MomentumFade = 0.95f;

		[Range(0.0f, ArcMaxAngle)]
		public float StartAngle = Mathf.PI / 2f;

		[Range(0.0f, 1.0f)]
		public float CutPart = 0.25f;

		[Range(0.0f, 1.0f)]
		public float SpringPart = 0.25f;

		[Range(0.0f, 90.0f)]
		public float RotateAngle = 5f;

		public ArcMover(bool isHorizontal)
		{
			IsHorizontal = isHorizontal;
			// With default fields: MinAngle = π × 0.125 ≈ 0.393, MaxAngle ≈ 2.749, soft band ≈
			// 0.687–2.454, and CurAngle = π/2 ≈ 1.571.
			MinAngle = ArcMaxAngle * (CutPart / 2);
			MaxAngle = ArcMaxAngle - MinAngle;
			MinAngleSpring = Mathf.Lerp(MinAngle, MaxAngle, SpringPart / 2);
			MaxAngleSpring = Mathf.Lerp(MinAngle, MaxAngle, 1 - (SpringPart / 2));
			CurAngle = Mathf.Clamp(StartAngle, MinAngleSpring, MaxAngleSpring);
			Momentum = 0f;
			// NaN means no spring is pending, which IsSpring tests for.
			TargetAngleOffset = Single.NaN;
		}

		public Vector3 Center { get; set; }

		public Vector2 Size { get; set; }

		public float MinAngle { get; private set; }

		public float MaxAngle { get; private set; }

		public float MinAngleSpring { get; private set; }

		public float MaxAngleSpring { get; private set; }

		public float CurAngle { get; private set; }

		public float Momentum { get; set; }

		public float TargetAngleOffset { get; private set; }

		public bool IsVertical
		{
			get { return !_isHorizontal; }
			set { _isHorizontal = !value; }
		}

		public bool IsHorizontal
		{
			get { return _isHorizontal; }
			set { _isHorizontal = value; }
		}

		private bool _isHorizontal;

		public bool IsSpring
		{
			get { return !Single.IsNaN(TargetAngleOffset); }
		}

		public bool IsMomentum
		{
			get { return Mathf.Abs(Momentum) >= 0.01f; }
		}

		public void UpdateProperties()
		{
			// Recomputes from the current fields and resets CurAngle to the clamped StartAngle;
			// momentum and any spring target are left unchanged.
			MinAngle = ArcMaxAngle * (CutPart / 2);
			MaxAngle = ArcMaxAngle - MinAngle;
			MinAngleSpring = Mathf.Lerp(MinAngle, MaxAngle, SpringPart / 2);
			MaxAngleSpring = Mathf.Lerp(MinAngle, MaxAngle, 1 - (SpringPart / 2));
			CurAngle = Mathf.Clamp(StartAngle, MinAngleSpring, MaxAngleSpring);
		}

		public void DrawArcGizmos()
		{
			Vector2 tang = 0.5f * Size;
			Vector3 centerPos = GetPosition(Vector3.zero, tang, Mathf.Lerp(MinAngle, MaxAngle, 0.5f));

			Gizmos.DrawCube(Center, Vector3.one * 0.3f);
			Gizmos.DrawCube(Center + centerPos, Vector3.one * 0.3f);

			// Draws one segment per degree, red outside the soft band and green inside it.
			for (float f = MinAngle; f < MaxAngle; f += Mathf.Deg2Rad)
			{
				float nextF = f + Mathf.Deg2Rad;
				Vector3 current = GetPosition(Vector3.zero, tang, f);
				Vector3 next = GetPosition(Vector3.zero, tang, nextF);

				if (f < MinAngleSpring || f > MaxAngleSpring)
					Gizmos.color = Color.red;
				else
					Gizmos.color = Color.green;

				Gizmos.DrawLine(Center + current, Center + next);
			}
		}

		public Vector3 UpdateMomentumAndSpring(Vector3 position, float delta)
		{
			// A pending spring suppresses momentum entirely until the spring reaches its target.
			if (IsSpring)
			{
				// ReSharper disable once CompareOfFloatsByEqualityOperator
				Momentum = 0f;

				// ReSharper disable PossibleLossOfFraction
				return Spring(position, Size * 0.5f);
				// ReSharper restore PossibleLossOfFraction
			}
			if (IsMomentum)
			{
				// Momentum 0.5 with fade 0.95 and delta 0.02 becomes 0.5 − 0.0095 = 0.4905, which
				// is then applied as another move.
				Momentum -= Momentum * MomentumFade * delta;
				return CalculateMove(position, Momentum);
			}
			
			// ReSharper disable PossibleLossOfFraction
			return GetPosition(position, Size * 0.5f, CurAngle);
			// ReSharper restore PossibleLossOfFraction
		}

		public void StopSpring()
		{
			TargetAngleOffset = Single.NaN;
		}

		private Vector3 Spring(Vector3 position, Vector3 tang)
		{
			// Uses Time.deltaTime rather than the caller's delta; within 0.001 rad it snaps to the
			// target and clears the spring.
			CurAngle = SpringLerp(CurAngle, TargetAngleOffset, SpringStrength, Time.deltaTime);
			if (Mathf.Abs(TargetAngleOffset - CurAngle) < 0.001f)
			{
				CurAngle = TargetAngleOffset;
				TargetAngleOffset = Single.NaN;
			}
			return GetPosition(position, tang, CurAngle);
		}

		public Vector3 GetPosition(Vector3 curPosition, Vector2 tang, float angle)
		{
			float x = tang.x * Mathf.Sin(angle);
			float y = tang.y * Mathf.Cos(angle);

			// The horizontal mover writes the cosine term to z and keeps curPosition.y; the
			// vertical mover writes it to y and keeps curPosition.z. At π/2 the cosine term is 0
			// and x equals tang.x.
			return new Vector3(x, IsHorizontal ? curPosition.y : y, IsHorizontal ? y : curPosition.z);
		}

		static float GetAngleOffsetPart(float angle, float minAngle, float maxAngle, Vector2 size)
		{
			// Mathf.Lerp clamps, so any |angle| ≥ size.y gives a full maxAngle step. Example:
			// offset 0.5 with size.y 5 gives 0.1 × 2.749 ≈ 0.275 rad.
			return Mathf.Sign(angle) * Mathf.Lerp(0f, maxAngle, Mathf.Abs(angle / size.y));
		}

		private float CalculateAngle(float curAngle, float offset, Vector2 size)
		{
			float angleOffset = GetAngleOffsetPart(offset, MinAngle, MaxAngle, size);
			// Clamps only to the hard range; the spring enforces the soft band afterwards.
			return Mathf.Clamp(curAngle + angleOffset, MinAngle, MaxAngle);
		}

		public Vector3 CalculateMove(Vector3 position, float offset)
		{
			CurAngle = CalculateAngle(CurAngle, offset, Size);
			// A spring target is set only outside the soft band; an existing target stays after
			// moving back inside.
			if (CurAngle < MinAngleSpring)
				TargetAngleOffset = MinAngleSpring;
			else if (CurAngle > MaxAngleSpring)
				TargetAngleOffset = MaxAngleSpring;

			Vector2 tang = 0.5f * Size;
			return GetPosition(position, tang, CurAngle);
		}

		public static float SpringLerp(float from, float to, float strength, float deltaTime)
		{
			if (deltaTime > 1f)
				deltaTime = 1f;
			// Runs one Lerp per millisecond of frame time, capped at 1 s, so the result depends
			// little on frame rate. Strength 10 over 16 ms gives 16 steps of 1%, leaving 0.99^16 ≈
			// 85% of the distance.
			int ms = Mathf.RoundToInt(deltaTime * 1000f);
			deltaTime = 0.001f * strength;
			for (int i = 0; i < ms; ++i)
				from = Mathf.Lerp(from, to, deltaTime);

			return from;
		}
	}
}
