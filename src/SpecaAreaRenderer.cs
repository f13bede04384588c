/*
 * Draws a ground overlay for a speca's target area after the camera renders, using immediate-mode
 * GL calls. A caller picks one of two modes with the SetSpeca overloads: caster mode places the
 * shape at a party member, and root mode follows a given Transform. Clear stops drawing.
 * OnPostRender builds one transform matrix from the current mode and the area's form, then passes
 * local-space sizes to a shape helper. Each helper draws flat geometry in the local XZ plane at y
 * 0, using the shared lineColor and fillColor fields, which only caster mode rewrites each frame.
 */
using UnityEngine;

public class SpecaAreaRenderer : MonoBehaviour {

	/// <summary>
	/// Colour intensities: in the active state the outline is grey at FillColorMax, and the fill's
	/// red channel pulses between FillColorMin and twice that value.
	/// </summary>
	private const float FillColorMax = 0.3f;
	private const float FillColorMin = 0.15f;
	/// <summary>
	/// Lifts the caster-mode overlay slightly above y 0; root mode uses the root's own height
	/// instead.
	/// </summary>
	private const float RenderHeight = 0.1f;
	/// <summary>
	/// Degrees per fan segment in DrawCircle and DrawTorus; Angle10 is the same step in radians, so
	/// the two must change together.
	/// </summary>
	private const float Division = 10;
	private const float Angle10 = Mathf.PI / 18f;

	public Material lineMaterial = null;
	/// <summary>
	/// These defaults only hold until a caster-mode frame overwrites them; root mode draws with
	/// whatever values were last set.
	/// </summary>
	private Color lineColor = Color.grey;
	private Color fillColor = Color.white;

	private SpecaBehaviour speca = null;
	private PartyBehaviour caster = null;
	private Quaternion direction = Quaternion.identity;
	private float distance = 0;

	private Transform root = null;

	/// <summary>
	/// Caster mode: the shape sits at the caster's position, turned by direction and, except for a
	/// torus, pushed forward along it by distance. root is left as is, but a non-null caster makes
	/// this mode win.
	/// </summary>
	public void SetSpeca(SpecaBehaviour speca, PartyBehaviour caster, Quaternion direction, float distance) {
		this.speca = speca;
		this.caster = caster;
		this.direction = direction;
		this.distance = distance;
	}
	/// <summary>
	/// Root mode: the shape follows the root's position, rotation and lossy scale. caster is not
	/// reset here, so call Clear first if caster mode was in use, or the caster branch still runs.
	/// </summary>
	public void SetSpeca(SpecaBehaviour speca, Transform root) {
		this.speca = speca;
		this.root = root;
	}
	/// <summary>
	/// Stops drawing, since OnPostRender returns when speca is null; direction and distance keep
	/// their values until the next caster-mode SetSpeca.
	/// </summary>
	public void Clear() {
		speca = null;
		caster = null;
		root = null;
	}

	/// <summary>
	/// Rectangle centred on the local origin, with width along x and height along z: one filled
	/// quad, then four line segments, each vertex pair being one edge.
	/// </summary>
	private void DrawRectangle(float width, float height) {
		Vector3 partyLeft = new Vector3(-width / 2f, 0, -height / 2f);
		Vector3 partyRight = new Vector3(width / 2f, 0, -height / 2f);
		Vector3 oppoLeft = new Vector3(-width / 2f, 0, height / 2f);
		Vector3 oppoRight = new Vector3(width / 2f, 0, height / 2f);
		
		GL.Begin(GL.QUADS);
		GL.Color(fillColor);
		GL.Vertex(partyLeft);
		GL.Vertex(partyRight);
		GL.Vertex(oppoRight);
		GL.Vertex(oppoLeft);
		GL.End();
		
		GL.Begin(GL.LINES);
		GL.Color(lineColor);
		GL.Vertex(partyLeft);
		GL.Vertex(partyRight);
		GL.Vertex(oppoLeft);
		GL.Vertex(oppoRight);
		GL.Vertex(partyLeft);
		GL.Vertex(oppoLeft);
		GL.Vertex(partyRight);
		GL.Vertex(oppoRight);
		GL.End();
	}

	/// <summary>
	/// Sector whose angle is in degrees, centred on local +z (at 180 degrees the point formula
	/// gives (0, 0, radius)). It steps from the left edge in 10-degree increments, drawing a chord
	/// and a filled triangle for each step, then closes the remainder to the right edge. Example:
	/// angle 45 puts the edges at 157.5 and 202.5 degrees, takes four full steps to 197.5 and adds
	/// one 5-degree closing piece.
	/// </summary>
	private void DrawCircle(float radius, float angle) {
		float angle0 = (180f - angle / 2f) * Mathf.Deg2Rad;
		float angle1 = (180f + angle / 2f) * Mathf.Deg2Rad;
		
		Vector3 slantLeft = new Vector3( -(Mathf.Sin(angle0) * radius), 0, -(Mathf.Cos(angle0) * radius) );
		Vector3 slantRight = new Vector3( -(Mathf.Sin(angle1) * radius), 0, -(Mathf.Cos(angle1) * radius) );

		// A full circle gets no radial edges, so no seam line is drawn from the centre.
		if(angle < 360) {
			GL.Begin(GL.LINES);
			GL.Color(lineColor);
			GL.Vertex(Vector3.zero);
			GL.Vertex(slantLeft);
			GL.Vertex(Vector3.zero);
			GL.Vertex(slantRight);
			GL.End();
		}

		// Number of whole 10-degree steps; 360 gives 36, which ends back at the start point.
		int fanDiv = Mathf.FloorToInt(angle / Division);
		for(int i = 1; i <= fanDiv; ++i) {
			float currentAngle = angle0 + Angle10 * i;
			Vector3 slant = new Vector3( -(Mathf.Sin(currentAngle) * radius), 0, -(Mathf.Cos(currentAngle) * radius) );
			GL.Begin(GL.LINES);
			GL.Color(lineColor);
			GL.Vertex(slantLeft);
			GL.Vertex(slant);
			GL.End();

			GL.Begin(GL.TRIANGLES);
			GL.Color(fillColor);
			GL.Vertex(Vector3.zero);
			GL.Vertex(slantLeft);
			GL.Vertex(slant);
			GL.End();

			// Advancing the left point makes the next segment start where this one ended.
			slantLeft = slant;
		}
		// Closes any leftover under 10 degrees; the test uses only the truncated integer part of
		// angle.
		if((int)angle % 10 != 0) {
			GL.Begin(GL.LINES);
			GL.Color(lineColor);
			GL.Vertex(slantLeft);
			GL.Vertex(slantRight);
			GL.End();

			GL.Begin(GL.TRIANGLES);
			GL.Color(fillColor);
			GL.Vertex(Vector3.zero);
			GL.Vertex(slantLeft);
			GL.Vertex(slantRight);
			GL.End();
		}
	}
	/// <summary>
	/// Same stepping as DrawCircle, but it fills quads between the outer and inner arcs.
	/// OnPostRender supplies inner from the area's offset. The sine and cosine of each edge are
	/// computed once and scaled by both radii.
	/// </summary>
	private void DrawTorus(float outer, float inner, float angle) {
		float angle0 = (180f - angle / 2f) * Mathf.Deg2Rad;
		float angle1 = (180f + angle / 2f) * Mathf.Deg2Rad;
		float sin0 = -Mathf.Sin(angle0);
		float sin1 = -Mathf.Sin(angle1);
		float cos0 = -Mathf.Cos(angle0);
		float cos1 = -Mathf.Cos(angle1);
		
		Vector3 outerLeft = new Vector3( sin0 * outer, 0, cos0 * outer );
		Vector3 outerRight = new Vector3( sin1 * outer, 0, cos1 * outer );
		Vector3 innerLeft = new Vector3( sin0 * inner, 0, cos0 * inner );
		Vector3 innerRight = new Vector3( sin1 * inner, 0, cos1 * inner );

		if(angle < 360) {
			GL.Begin(GL.LINES);
			GL.Color(lineColor);
			GL.Vertex(outerLeft);
			GL.Vertex(innerLeft);
			GL.Vertex(outerRight);
			GL.Vertex(innerRight);
			GL.End();
		}

		int fanDiv = Mathf.FloorToInt(angle / Division);
		for(int i = 1; i <= fanDiv; ++i) {
			float currentAngle = angle0 + Angle10 * i;
			float sin = -Mathf.Sin(currentAngle);
			float cos = -Mathf.Cos(currentAngle);
			Vector3 outerPoint = new Vector3( sin * outer, 0, cos * outer );
			Vector3 innerPoint = new Vector3( sin * inner, 0, cos * inner );
			GL.Begin(GL.LINES);
			GL.Color(lineColor);
			GL.Vertex(outerLeft);
			GL.Vertex(outerPoint);
			GL.Vertex(innerLeft);
			GL.Vertex(innerPoint);
			GL.End();

			GL.Begin(GL.QUADS);
			GL.Color(fillColor);
			GL.Vertex(outerLeft);
			GL.Vertex(outerPoint);
			GL.Vertex(innerPoint);
			GL.Vertex(innerLeft);
			GL.End();

			outerLeft = outerPoint;
			innerLeft = innerPoint;
		}
		if((int)angle % 10 != 0) {
			GL.Begin(GL.LINES);
			GL.Color(lineColor);
			GL.Vertex(outerLeft);
			GL.Vertex(outerRight);
			GL.Vertex(innerLeft);
			GL.Vertex(innerRight);
			GL.End();

			GL.Begin(GL.QUADS);
			GL.Color(fillColor);
			GL.Vertex(outerLeft);
			GL.Vertex(outerRight);
			GL.Vertex(innerRight);
			GL.Vertex(innerLeft);
			GL.End();
		}
	}
	/// <summary>
	/// Plus sign of total length size and arm width thickness, centred on the origin. The fill uses
	/// three quads: the full bar along z, plus two arms along x that stop at the central square, so
	/// the centre is covered only once.
	/// </summary>
	private void DrawCross(float size, float thickness) {
		Vector3 partyLeft2 = new Vector3(-thickness / 2f, 0, -size / 2f);
		Vector3 partyRight2 = new Vector3(thickness / 2f, 0, -size / 2f);
		Vector3 oppoLeft2 = new Vector3(-thickness / 2f, 0, size / 2f);
		Vector3 oppoRight2 = new Vector3(thickness / 2f, 0, size / 2f);
		Vector3 partyLeft3 = new Vector3(-size / 2f, 0, -thickness / 2f);
		Vector3 partyRight3 = new Vector3(size / 2f, 0, -thickness / 2f);
		Vector3 oppoLeft3 = new Vector3(-size / 2f, 0, thickness / 2f);
		Vector3 oppoRight3 = new Vector3(size / 2f, 0, thickness / 2f);
		Vector3 partyLeft1 = new Vector3(-thickness / 2f, 0, -thickness / 2f);
		Vector3 partyRight1 = new Vector3(thickness / 2f, 0, -thickness / 2f);
		Vector3 oppoLeft1 = new Vector3(-thickness / 2f, 0, thickness / 2f);
		Vector3 oppoRight1 = new Vector3(thickness / 2f, 0, thickness / 2f);
		
		GL.Begin(GL.QUADS);
		GL.Color(fillColor);
		GL.Vertex(partyLeft2);
		GL.Vertex(partyRight2);
		GL.Vertex(oppoRight2);
		GL.Vertex(oppoLeft2);
		GL.End();
		GL.Begin(GL.QUADS);
		GL.Color(fillColor);
		GL.Vertex(partyLeft3);
		GL.Vertex(partyLeft1);
		GL.Vertex(oppoLeft1);
		GL.Vertex(oppoLeft3);
		GL.End();
		GL.Begin(GL.QUADS);
		GL.Color(fillColor);
		GL.Vertex(partyRight1);
		GL.Vertex(partyRight3);
		GL.Vertex(oppoRight3);
		GL.Vertex(oppoRight1);
		GL.End();
		
		// Each corner is emitted twice so that consecutive pairs chain around the outline: 24
		// vertices make the 12 edges of the cross.
		GL.Begin(GL.LINES);
		GL.Color(lineColor);
		GL.Vertex(partyLeft2);
		GL.Vertex(partyRight2);
		GL.Vertex(partyRight2);
		
		GL.Vertex(partyRight1);
		GL.Vertex(partyRight1);
		GL.Vertex(partyRight3);
		GL.Vertex(partyRight3);
		
		GL.Vertex(oppoRight3);
		GL.Vertex(oppoRight3);
		GL.Vertex(oppoRight1);
		GL.Vertex(oppoRight1);
		GL.Vertex(oppoRight2);
		GL.Vertex(oppoRight2);
		GL.Vertex(oppoLeft2);
		GL.Vertex(oppoLeft2);
		
		GL.Vertex(oppoLeft1);
		GL.Vertex(oppoLeft1);
		GL.Vertex(oppoLeft3);
		GL.Vertex(oppoLeft3);
		GL.Vertex(partyLeft3);
		GL.Vertex(partyLeft3);
		GL.Vertex(partyLeft1);
		GL.Vertex(partyLeft1);
		GL.Vertex(partyLeft2);
		GL.End();
	}

	/// <summary>
	/// Unity calls this after the camera renders, so the shape lands on top of the finished frame.
	/// Nothing is drawn when there is no speca, the caster is dead, or the form has no shape here.
	/// </summary>
	private void OnPostRender() {
		// Starts as a zero matrix; every path that reaches the drawing code assigns it.
		Matrix4x4 m = new Matrix4x4();

		if(speca == null ||
		   (caster != null && caster.isAlive == false))
			return;

		if(speca.area.form == SpecaBehaviour.SpecaArea.Form.None ||
		   speca.area.form == SpecaBehaviour.SpecaArea.Form.All ||
		   speca.area.form == SpecaBehaviour.SpecaArea.Form.BattleField)
			return;

		if(caster != null) {
			// The active look applies when battle time is running and the caster is ready or has
			// BuffSampoHissatsu. In that state the fill's red pulses with the absolute sine of 5t,
			// from 0.15 at t 0 up to 0.3 at its peak. Otherwise the colours are fixed and dim.
			if(BattleTime.isPaused != true &&
			   (caster.isSpecaReady == true || caster.GetComponent<BuffSampoHissatsu>() != null)) {
				lineColor = new Color(FillColorMax, FillColorMax, FillColorMax);
				fillColor = new Color(FillColorMin + Mathf.Abs(Mathf.Sin(BattleTime.time * 5f)) * FillColorMin, 0, 0);
			} else {
				lineColor = new Color(FillColorMin, FillColorMin, FillColorMin);
				fillColor = new Color(FillColorMin, 0, 0);
			}

			// Ally-targeting filters turn the fill green at 60% of the red value, e.g. red 0.15
			// becomes green 0.09.
			switch(speca.filter) {
			case SpecaBehaviour.FilterType.Self:
			case SpecaBehaviour.FilterType.AllyParty:
			case SpecaBehaviour.FilterType.AllyOutpost:
			case SpecaBehaviour.FilterType.AllyPartyAndSummon:
				fillColor.g = fillColor.r * 0.6f;
				fillColor.r = 0;
				break;
			default:
				break;
			}

			// Side forms cover half the field. Mathf.Sign returns 1 for 0, so AllySide puts team 0
			// at -FieldSize.x/2 and team 1 at +FieldSize.x/2, and EnemySide is the mirror. The 90
			// or -90 degree yaw lays the rectangle's height along world x.
			if(speca.area.form == SpecaBehaviour.SpecaArea.Form.AllySide ||
			   speca.area.form == SpecaBehaviour.SpecaArea.Form.EnemySide) {
				Vector3 position = Vector3.zero;
				position.y = RenderHeight;
				if(speca.area.form == SpecaBehaviour.SpecaArea.Form.AllySide)
					position.x = BattleManager.FieldSize.x / 2f * Mathf.Sign(caster.teamID - 1);
				else
					position.x = BattleManager.FieldSize.x / 2f * Mathf.Sign(-caster.teamID);
				Quaternion rotation = Quaternion.Euler(0, (caster.teamID == 0 ? 90 : -90), 0);
				m = Matrix4x4.TRS(position, rotation, Vector3.one);
			} else {
				Vector3 position = caster.position;
				position.y = RenderHeight;
				// A torus stays centred on the caster, since its offset serves as the inner radius
				// rather than a shift.
				if(speca.area.form != SpecaBehaviour.SpecaArea.Form.Torus)
					position += direction * Vector3.forward * distance;
				m = Matrix4x4.TRS(position, direction, Vector3.one);
			}
		} else {
			Vector3 position = root.position;
			Quaternion rotation = root.rotation;
			Vector3 scale = root.lossyScale;
			float offset = 0;

			// The shift runs along the root's forward axis and is multiplied by scale.x, so it
			// grows with the root; a torus is not shifted, as in caster mode.
			if(speca.area.form == SpecaBehaviour.SpecaArea.Form.AllySide) {
				offset = -(BattleManager.FieldSize.x / 2f);
			} else if(speca.area.form == SpecaBehaviour.SpecaArea.Form.EnemySide) {
				offset = BattleManager.FieldSize.x / 2f;
			} else if(speca.area.form != SpecaBehaviour.SpecaArea.Form.Torus) {
				offset = speca.area.offset + speca.area.freeRange;
			}
			if(offset != 0) {
				position = position + rotation * Vector3.forward * scale.x * offset;
			}
			m = Matrix4x4.TRS(position, rotation, scale);
		}

		// Multiplying the matrix in turns the helpers' local coordinates into world positions;
		// PopMatrix at the end restores the previous state.
		GL.PushMatrix();
		GL.MultMatrix(m);

		// Binds the material's first pass so the GL calls that follow use its shader.
		lineMaterial.SetPass(0);

		switch(speca.area.form) {
		case SpecaBehaviour.SpecaArea.Form.Square:
			if(caster != null) {
				DrawRectangle(speca.area.width_radius, speca.area.height_angle);
			} else {
				// In root mode the width is capped at twice FieldSize.y.
				DrawRectangle(Mathf.Min(BattleManager.FieldSize.y * 2f, speca.area.width_radius), speca.area.height_angle);
			}
			break;
		case SpecaBehaviour.SpecaArea.Form.Circle:
			DrawCircle(speca.area.width_radius, speca.area.height_angle);
			break;
		case SpecaBehaviour.SpecaArea.Form.Torus:
			DrawTorus(speca.area.width_radius, speca.area.offset, speca.area.height_angle);
			break;
		case SpecaBehaviour.SpecaArea.Form.Cross:
			DrawCross(speca.area.width_radius, speca.area.height_angle);
			break;
		case SpecaBehaviour.SpecaArea.Form.AllySide:
		case SpecaBehaviour.SpecaArea.Form.EnemySide:
			// Twice FieldSize.y across and FieldSize.x deep; in caster mode, centred at plus or
			// minus FieldSize.x/2, it runs from x 0 out to plus or minus FieldSize.x.
			DrawRectangle(BattleManager.FieldSize.y * 2f, BattleManager.FieldSize.x);
			break;
		}

		GL.PopMatrix();
	}
}
