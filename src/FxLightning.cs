/*
 * Draws a jagged lightning line between two points, which follow the anchors when these are set.
 * The line is rebuilt at most about every 0.016 seconds, with randomly jittered interior points
 * spaced by granularity and start and end points kept exact.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class FxLightning : MonoBehaviour
{
	public Vector3[] position = new Vector3[2];
	public Transform[] anchor = new Transform[2];
	
	public float width = 1.0f;
	public float granularity = 0.5f;
	public float amplitude = 0.3f;
	
	float time = 0.0f;
	
	LineRenderer line;
	
	public void SetColor(Color c)
	{
		line.startColor = line.endColor = c;
	}
	
	void Awake()
	{
		line = GetComponent<LineRenderer>();
	}
	
	void Update()
	{
		// A disabled line is not rebuilt; SetColor, too, relies on the line found in Awake.
		if (!line.enabled) return;
		
		if (Time.time - time < 0.016f) return;
		time = Time.time;
		
		if (anchor[0] != null) position[0] = anchor[0].position;
		if (anchor[1] != null) position[1] = anchor[1].position;
		
		var delta = position[1] - position[0];
		// e.g. a length of 2 with granularity 0.5 gives 4 interior points, 6 positions in all, at
		// 1/5 to 4/5 along the line.
		var count = Mathf.FloorToInt(delta.magnitude / granularity);
		
		line.numPositions = count + 2;
		line.startWidth = line.endWidth = width;
		
		line.SetPosition(0, position[0]);
		
		for (var i = 1; i <= count; i++) {
			var jitter = new Vector3(Random.Range(-1.0f, 1.0f) * amplitude, Random.Range(-1.0f, 1.0f) * amplitude, Random.Range(-1.0f, 1.0f) * amplitude);
			line.SetPosition(i, position[0] + delta * ((float)i / (count + 1)) + jitter);
		}
		
		line.SetPosition(count + 1, position[1]);
	}
}
