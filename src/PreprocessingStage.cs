/// <summary>
/// When a package's file mapping (XmlAppFileMapping) is applied while a build is made: before or after the build.
/// </summary>
public enum PreprocessingStage
{
	PRE_BUILD,
	POST_BUILD,
}
