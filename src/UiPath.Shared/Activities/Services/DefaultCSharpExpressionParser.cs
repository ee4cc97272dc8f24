using System;
using System.Text;

using Microsoft.CSharp.Activities;

using UiPath.Shared.Activities.Services.Interfaces;

namespace UiPath.Shared.Activities.Services
{
    /// <summary>
    /// Handle simple parsing of C# expressions.
    /// </summary>
    internal class DefaultCSharpExpressionParser : ICSharpExpressionParser
    {
        /// <summary>
        /// Returns true with text left null for a null value or blank expression, and false when
        /// the text is not wrapped in quotes.
        /// </summary>
        public bool TryGetStringLiteral(CSharpValue<string> value, out string text)
        {
            text = null;

            var expr = value?.ExpressionText?.Trim();

            if (string.IsNullOrEmpty(expr))
                return true; //empty string literal

            if (expr[0] != '"' || expr[expr.Length - 1] != '"')
                return false; //not a string literal

            var escape = false;
            var stringBuilder = new StringBuilder();
            var i = 1;
            for (; i < expr.Length; i++)
            {
                var c = expr[i];
                // A backslash is dropped and the next character is kept as is, so \n yields n, not
                // a newline.
                if (c == '\\' && !escape)
                {
                    escape = true;
                }
                else if (c == '"' && !escape)
                {
                    // Stops at the first unescaped quote; any text after it, as in "a" + "b",
                    // makes the check below return false.
                    break;
                }
                else
                {
                    escape = false;
                    stringBuilder.Append(c);
                }
            }

            //the closing quotation mark is not the last character
            if (i < expr.Length - 1)
                return false;

            //we found a value
            text = stringBuilder.ToString();
            return true;
        }
    }
}
