/*
 * Adds a Code prefix for ASP.NET dollar expressions, whose text is emitted unchanged as a code
 * snippet in the compiled page.
 */
using System.CodeDom;
using System.Web.Compilation;
using System.Web.UI;

namespace Evvilix.eShop.Web.eShop.Pages;

[ExpressionPrefix("Code")]
public class CodeExpressionBuilder : ExpressionBuilder
{
    public override CodeExpression GetCodeExpression(BoundPropertyEntry entry, object parsedData, ExpressionBuilderContext context)
    {
        return new CodeSnippetExpression(entry.Expression);
    }
}
