namespace Evvilix.Fusion.Server.Files
{
	/// <summary>
	/// Namespace documentation holder
	/// </summary>
	public class NamespaceDoc
	{
	}
}
