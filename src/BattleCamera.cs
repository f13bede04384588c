/*
 * The camera's goals (destination, target, distance, bird's-eye flag) are set by callers and only
 * eased toward in LateUpdate, so every setter takes effect gradually unless SetDistance is asked
 * for an immediate jump. BackupState and RestoreState bracket a temporary shot such as a cut-in:
 * RestoreState without an earlier BackupState restores a default State, with zero destination,
 * zero distance and no target.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System.Collections;

/// <summary>
/// Battle camera rig. The rig sits on the ground point it looks at and is tilted around x; its
/// first child holds the camera, pulled back along local z by the distance. LateUpdate eases the
/// rig toward the followed actor (or the set position) and the distance toward its goal; bird's-eye
/// view overrides both with birdviewCenter / birdviewDistance / birdviewAngle.
/// </summary>
public class BattleCamera : MonoBehaviour
{
	// イベント用カメラ（シーン側で登録する）。ParseeShadowBehaviour がチーム別に [5] [6] を使う
	public static BattleCamera[] eventCams = new BattleCamera[8];

	public float zoomSpeed = 6f;
	public float distanceMin = 10f;
	public float distanceMax = 40f;
	public float birdviewDistance = 60f;
	public Vector3 birdviewCenter;
	public float birdviewAngle = 80f;
	public VignetteAndChromaticAberration vignetting;
	public SpecaAreaRenderer specaAreaRenderer;

	/// <summary>
	/// Each unit of zoom delta moves the goal distance by this much: a delta of 0.1 at distance 25
	/// gives 27, then clamped to distanceMin..distanceMax.
	/// </summary>
	const float ZoomStep = 20f;

	public Camera mainCamera { get; private set; }
	public BattleActor target { get; private set; }
	public bool isBirdviewMode { get; private set; }
	public Vector3 pos { get { return transform.position; } }

	Transform holder;
	Vector3 destination;
	float distance;
	/// <summary>
	/// The eased distance actually applied to the holder, while distance is the goal it approaches.
	/// </summary>
	float currentDistance;
	float angle;
	float yaw;

	struct State
	{
		public Vector3 destination;
		public float distance;
		public BattleActor target;
		public bool birdview;
		public float vignetting;
	}
	State backup;

	void Awake()
	{
		holder = transform.GetChild(0);
		mainCamera = GetComponentInChildren<Camera>();
		if (!vignetting) vignetting = GetComponentInChildren<VignetteAndChromaticAberration>();
		if (!specaAreaRenderer) specaAreaRenderer = GetComponentInChildren<SpecaAreaRenderer>();
		angle = transform.eulerAngles.x;
		yaw = transform.eulerAngles.y;
		destination = transform.position;
		// The starting goal comes from the holder's placement in the scene; a holder at local z
		// -50 gives 40 with the default maximum.
		distance = Mathf.Clamp(-holder.localPosition.z, distanceMin, distanceMax);
	}

	void OnEnable()
	{
		// 無効中に iTween などで動かされた位置から続ける
		if (holder) currentDistance = -holder.localPosition.z;
	}

	public void SetTarget(BattleActor target)
	{
		this.target = target;
	}

	public void SetPos(Vector3 position)
	{
		// Clearing the target matters, since LateUpdate would otherwise overwrite destination with
		// the target's position every frame.
		target = null;
		destination = position;
	}

	public Vector3 GetPos()
	{
		return destination;
	}

	public void SetDistance(float distance, bool immediate = false)
	{
		// 「カメラのズームなし」ではカットインやイベントが距離を変えない
		if (SaveData.noCameraZoom) return;
		// Unlike Zoom, this value is not clamped to distanceMin..distanceMax.
		this.distance = distance;
		if (immediate) {
			currentDistance = distance;
			holder.localPosition = new Vector3(0, 0, -distance);
		}
	}

	public void Zoom(float delta)
	{
		// Bird's-eye view ignores zoom because LateUpdate uses birdviewDistance instead.
		if (delta == 0f || isBirdviewMode) return;
		distance = Mathf.Clamp(distance + delta * ZoomStep, distanceMin, distanceMax);
	}

	public void Birdview(bool on)
	{
		isBirdviewMode = on;
	}

	public void BackupState()
	{
		backup = new State {
			destination = destination,
			distance = distance,
			target = target,
			birdview = isBirdviewMode,
			vignetting = vignetting ? vignetting.intensity : 0f,
		};
	}

	public void RestoreState()
	{
		// Stopping coroutines halts a running GrayOut, which would otherwise keep overwriting the
		// restored vignetting.
		StopAllCoroutines();
		destination = backup.destination;
		distance = backup.distance;
		target = backup.target;
		isBirdviewMode = backup.birdview;
		if (vignetting) vignetting.intensity = backup.vignetting;
	}

	/// <summary>Darkens the view to full vignetting over the given seconds.</summary>
	public void GrayOut(int time)
	{
		StartCoroutine(GrayOutCoroutine(time));
	}

	IEnumerator GrayOutCoroutine(float time)
	{
		float from = vignetting.intensity;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			vignetting.intensity = Mathf.Lerp(from, 1f, t / time);
			yield return null;
		}
		// The final set covers the last fraction skipped by the loop, and a time of 0 jumps
		// straight to 1.
		vignetting.intensity = 1f;
	}

	void LateUpdate()
	{
		// Once the target is gone, destination keeps its last followed position.
		if (target) destination = target.position;
		// At 60 frames a second with zoomSpeed 6, t is 0.1, so each frame closes a tenth of the
		// remaining gap; frames longer than a sixth of a second snap to the goal.
		float t = Mathf.Clamp01(Time.deltaTime * zoomSpeed);
		var goalPos = isBirdviewMode ? birdviewCenter : destination;
		var goalDistance = isBirdviewMode ? birdviewDistance : distance;
		var goalAngle = isBirdviewMode ? birdviewAngle : angle;
		transform.position = Vector3.Lerp(transform.position, goalPos, t);
		// Rotation turns at most 180 degrees per second toward the goal pitch, with yaw fixed from
		// Awake.
		transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(goalAngle, yaw, 0f), 180f * Time.deltaTime);
		currentDistance = Mathf.Lerp(currentDistance, goalDistance, t);
		holder.localPosition = new Vector3(0, 0, -currentDistance);
	}
}
