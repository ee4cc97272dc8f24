/*
 * Merges a theme resource dictionary into the application's resources, chosen by the workflow
 * designer's current theme name. "Light" loads the classic path and "Dark" loads the dark path.
 * Any other or missing theme adds nothing. Both paths must be absolute URIs. Errors from reading
 * the theme or loading a dictionary are traced and not rethrown.
 */
using System;
using System.Diagnostics;
using System.Windows;
using UiPath.Activities.Contracts;

namespace UiPath.Terminal.Activities.Design
{
    public static class ThemeUtils
    {
        private const string _light = "Light";
        private const string _dark = "Dark";

        public static void SetupTheme(
            string pathToClassicThemeResources,
            string pathToDarkThemeResources)
        {
            try
            {
                // A null Info gives a null switch value, which falls to the default case.
                switch (WorkflowDesignerContractRegistry.Instance.Info?.CurrentTheme)
                {
                    case _light:

                        // Each call appends another dictionary, so repeated calls stack them.
                        Application.Current.Resources.MergedDictionaries
                            .Add(new ResourceDictionary { Source = new Uri(pathToClassicThemeResources, UriKind.Absolute) });
                        break;

                    case _dark:

                        Application.Current.Resources.MergedDictionaries
                            .Add(new ResourceDictionary { Source = new Uri(pathToDarkThemeResources, UriKind.Absolute) });
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }
    }
}
