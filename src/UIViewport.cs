using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;
	Camera mCam;

	void Start ()
	{
		mCam = GetComponent<Camera>() ;
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	// Update is called once per frame
	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			if (topLeft.gameObject.activeInHierarchy)
			{
				// Since the target's scale may be animated, we must first calculate the dimensions
				Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
				Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
				// Viewport rect runs from the top-left marker's x to the bottom-right marker's y,
				// as screen fractions (0..1).
				Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
					(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
				// Ortho size scales with the viewport's height fraction, so world scale matches
				// the source camera; e.g. fullSize 1 and a half-height rect gives 0.5.
				float size = fullSize * rect.height;

				// There is no point in updating these values every frame
				if (rect != mCam.rect) mCam.rect = rect;
				if (mCam.orthographicSize != size) mCam.orthographicSize = size;
				mCam.enabled = true;
			}
			else
			{
				// Hidden while the top-left marker is inactive; if either marker is unassigned the
				// camera is left as it was.
				mCam.enabled = false;
			}
		}
	}
}
