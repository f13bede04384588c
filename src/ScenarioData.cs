/// <summary>
/// シナリオひとつとそのチャプター (EventDB の要素).
/// </summary>
[System.Serializable]
public class ScenarioData
{
	public string scenarioName;
	public ChapterData[] chapters;
}
