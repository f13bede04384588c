/// <summary>
/// ビルドの版とバージョン確認.
/// </summary>
public static class Version
{
	public const string current = "5.0.0";

	/// <summary>
	/// 体験版か. 購入を証明するものがないので、このビルドは常に体験版.
	/// </summary>
	public static bool isDemo { get { return true; } }

	/// <summary>
	/// β版か.
	/// </summary>
	public static bool isBeta { get { return IsBeta(current); } }

	/// <summary>
	/// 正式版の番号 (数字とドットだけ) でなければβ版.
	/// </summary>
	public static bool IsBeta(string version)
	{
		System.Version v;
		return !System.Version.TryParse(version, out v);
	}

	/// <summary>
	/// 公開中の最新バージョンの文字列が、このビルドより新しいか.
	/// </summary>
	public static bool IsDeprecated(string latestVersionText)
	{
		System.Version latest;
		if (!System.Version.TryParse((latestVersionText ?? "").Trim(), out latest))
			return false;
		return latest > System.Version.Parse(current);
	}
}
