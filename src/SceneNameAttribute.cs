using UnityEngine;

/// <summary>
/// インスペクタでシーン名を選ぶための属性. allowRandom はランダム (StageData.Random) を許すか.
/// </summary>
public class SceneNameAttribute : PropertyAttribute
{
	public readonly bool allowRandom;

	public SceneNameAttribute(bool allowRandom)
	{
		this.allowRandom = allowRandom;
	}
}
