/*
 * Tries to read a CSharpValue<string> expression as a plain string literal and reports through its
 * bool result whether that worked.
 */
using Microsoft.CSharp.Activities;

namespace UiPath.Shared.Activities.Services.Interfaces
{
    public interface ICSharpExpressionParser
    {
        bool TryGetStringLiteral(CSharpValue<string> value, out string text);
    }
}
