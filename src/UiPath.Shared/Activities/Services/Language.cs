/*
 * Choice of expression language; VisualBasic is 0, so it is the default value.
 */
namespace UiPath.Shared.Activities.Services
{
    public enum Language
    {
        VisualBasic,
        CSharp
    }
}
