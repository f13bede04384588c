/// <summary>
/// スペカの種類 (旧データ形式).
/// </summary>
public class SpecaData
{
	public enum SpecaType
	{
	}
}
