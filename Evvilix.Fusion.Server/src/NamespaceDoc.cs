/*
 * Declares an empty public class in the Evvilix.Fusion.Server namespace.
 */
namespace Evvilix.Fusion.Server
{
	public class NamespaceDoc
	{
	}

}
