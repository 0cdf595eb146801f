/*
 * Registers the Code expression prefix for page markup.
 */
using System.CodeDom;
using System.Web.Compilation;
using System.Web.UI;

namespace Evvilix.eShop.Web.Base.Extensions
{
	[ExpressionPrefix("Code")]
	public class CodeExpressionBuilder : ExpressionBuilder
	{
		public override CodeExpression GetCodeExpression(BoundPropertyEntry entry, object parsedData, ExpressionBuilderContext context)
		{
			// The text after the prefix is compiled verbatim into the page, so it must be a valid
			// expression in the page's language.
			return new CodeSnippetExpression(entry.Expression);
		}
	}
}
