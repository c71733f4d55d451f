public static class SpawnPatternUtils
{
	/// <summary>
	/// Size of a world chunk along x (and of a spawn cell along z).
	/// </summary>
	public static float mGridSize = 100f;
}
