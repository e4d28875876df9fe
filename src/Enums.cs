// 공용 상수
public static class Enums
{
	public static class StaticObjectTag
	{
		/// <summary>
		/// Must match a tag name defined in the Unity project for tag lookups to work.
		/// </summary>
		public const string ARROW = "ARROW";
	}
}
