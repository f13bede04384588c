/// <summary>
/// 特技の種類. 値は 0 から連続し、SkillDB.db の並びと同じ.
/// CharStatus の特技マスクのビット番号でもあるので 32 未満に収める.
/// </summary>
public enum SkillType
{
	ダッシュ,
	レーザー,
	格闘,
	バラマキ,
	回避,
	奏者,
	治癒,
	狙撃,
	術式,
}
