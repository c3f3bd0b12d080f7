// Stand-in for the engine's Camera: a perspective or orthographic projection from the object's pose onto
// the Screen; draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		internal static readonly List<Camera> s_All = new List<Camera>();

		[SerializeField] float m_FieldOfView = 60f;
		[SerializeField] float m_NearClipPlane = 0.3f;
		[SerializeField] float m_FarClipPlane = 1000f;
		[SerializeField] bool m_Orthographic;
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] float m_Depth;
		[SerializeField] int m_CullingMask = -1;
		[SerializeField] RenderTexture m_TargetTexture;

		public Camera() { s_All.Add(this); }

		// The first enabled camera of an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (var c in Live()) if (c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		internal static List<Camera> Live()
		{
			s_All.RemoveAll(c => c == null);
			return s_All.FindAll(c => c.gameObject != null && c.isActiveAndEnabled);
		}

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
		/// <summary>
		/// Always the whole Screen in this stub; Unity sizes a camera's pixels from its viewport
		/// rect, or from its targetTexture when one is set.
		/// </summary>
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		/// <summary>
		/// Read-only here and always width over height (1080 / 1920 = 0.5625 by default); Unity
		/// also lets a script set aspect.
		/// </summary>
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		public void Render() { }

		// Half the view's height at a depth along the camera's forward axis.
		float HalfHeight(float depth)
		{
			return m_Orthographic ? m_OrthographicSize : depth * (float)Math.Tan(m_FieldOfView * Math.PI / 360.0);
		}

		// Screen pixels (x, y) and depth z (world units in front of the camera).
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(local.z), w = h * aspect;
			if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3((local.x / w + 1f) * 0.5f, (local.y / h + 1f) * 0.5f, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z), w = h * aspect;
			var local = new Vector3((position.x * 2f - 1f) * w, (position.y * 2f - 1f) * h, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		// A ray from the near plane through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 v = ScreenToViewportPoint(position);
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, m_NearClipPlane));
			if (m_Orthographic) return new Ray(near, transform.rotation * Vector3.forward);
			return new Ray(near, near - transform.position);
		}
	}
}
