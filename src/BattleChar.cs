using UnityEngine;

/// <summary>
/// One character model of a party: animator, spell cards, effect prefabs and cut-in art. The
/// prefab comes from the character's AssetBundle.
/// </summary>
public class BattleChar : MonoBehaviour
{
	public Animator mainAnimator;
	// 楽器など、キャラ固有の付属物
	public MonoBehaviour option;
	// Indexed by Specaid / fxID; the spell card effects use entries 0..2.
	public GameObject[] specaFx;
	public Texture[] specaCutin;
	public MovieTexture specaMovie;
	public Texture2D paperdoll;
	public Texture namePlate;
	public string victoryText;

	public CharStatus status { get; private set; }
	public int teamID { get; private set; }

	public SpecaBehaviour speca { get; private set; }
	public SpecaBehaviour specaAlt { get; private set; }

	public int specaCost { get { return speca.cost; } }

	public bool isMusician
	{
		get { return status != null && (status.skill & SkillBase.SkillMask(SkillType.奏者)) != 0; }
	}

	void Awake()
	{
		if (!mainAnimator) mainAnimator = GetComponentInChildren<Animator>();
	}

	public void SetCharStatus(CharStatus status)
	{
		this.status = status;
	}

	public void Initialize(int teamID, CharStatus status)
	{
		this.teamID = teamID;
		SetCharStatus(status);
		// スペカはキャラごとに複製する（コストや範囲がバトル中に書き換わるため）
		speca = CreateSpeca(status.specaPrefab);
		specaAlt = CreateSpeca(status.specaPrefabAlt);
	}

	SpecaBehaviour CreateSpeca(SpecaBehaviour prefab)
	{
		if (!prefab) return null;
		var s = Instantiate(prefab);
		s.transform.SetParent(transform, false);
		return s;
	}

	/// <summary>Exchanges the spell card with the alternative one; a second call swaps back.</summary>
	public void SwapSpeca()
	{
		if (!specaAlt) return;
		var s = speca;
		speca = specaAlt;
		specaAlt = s;
	}

	public void ReplaceSpeca(SpecaBehaviour newSpeca)
	{
		speca = newSpeca;
	}
}
