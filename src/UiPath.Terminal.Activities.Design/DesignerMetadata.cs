/*
 * Registers design-time metadata for the terminal activities: the designer view each activity
 * opens in, its toolbox category, its display name and description, and a localized label for the
 * DisplayName property of every activity. Register fills one AttributeTableBuilder, partly by
 * direct calls and partly through two helpers. It then publishes the builder to MetadataStore as a
 * single table. Only after that does it pass the classic and dark theme color dictionaries to
 * ThemeUtils. All display strings come from the UiPath_Terminal_Activities_Design resource class,
 * so the wording in the designer is changed there, not here.
 */
using System;
using System.Activities;
using System.Activities.Presentation;
using System.Activities.Presentation.Metadata;
using System.Activities.Presentation.View;
using System.ComponentModel;
using System.Linq;
using UiPath.Terminal.Activities.Design.Designers;
using UiPath.Terminal.Activities.Design.Properties;
using UiPath.Terminal.Advanced.Activities;

namespace UiPath.Terminal.Activities.Design
{
    public class DesignerMetadata : IRegisterMetadata
    {
    
        /// <summary>
        /// Pack URIs of XAML color dictionaries inside this assembly, one for each theme; both are
        /// passed to ThemeUtils.SetupTheme at the end of Register.
        /// </summary>
        private const string _pathToClassicThemeResources = "pack://application:,,,/UiPath.Terminal.Activities.Design;component/Themes/ClassicThemeColors.xaml";
        private const string _pathToDarkThemeResources = "pack://application:,,,/UiPath.Terminal.Activities.Design;component/Themes/DarkThemeColors.xaml";

        /// <summary>
        /// Entry point that the workflow designer calls through IRegisterMetadata.
        /// </summary>
        public void Register()
        {
            var builder = new AttributeTableBuilder();

            // Designers are shared rather than one per activity: TerminalGetField,
            // TerminalSetField and TerminalWaitFieldText use GetSetWaitFieldDesigner,
            // TerminalGetFieldAtPosition and TerminalMoveCursor use GetFieldAtPositionDesigner,
            // and TerminalSetFieldAtPosition and TerminalWaitTextAtPosition use
            // SetFieldAtPositionDesigner, so a change to one of these views affects every activity
            // mapped to it. TerminalSession gets a designer here even though
            // BrowsableAttribute(false) is added to it further down.
            builder.AddCustomAttributes(typeof(TerminalSession),
                new DesignerAttribute(typeof(SessionDesigner)));
            builder.AddCustomAttributes(typeof(TerminalGetField),
                new DesignerAttribute(typeof(GetSetWaitFieldDesigner)));
            builder.AddCustomAttributes(typeof(TerminalSetField),
                new DesignerAttribute(typeof(GetSetWaitFieldDesigner)));
            builder.AddCustomAttributes(typeof(TerminalWaitFieldText),
                new DesignerAttribute(typeof(GetSetWaitFieldDesigner)));
            builder.AddCustomAttributes(typeof(TerminalSendControlKey),
                new DesignerAttribute(typeof(SendControlKeyDesigner)));
            builder.AddCustomAttributes(typeof(TerminalWaitScreenText),
                new DesignerAttribute(typeof(WaitScreenTextDesigner)));
            builder.AddCustomAttributes(typeof(TerminalGetFieldAtPosition),
                new DesignerAttribute(typeof(GetFieldAtPositionDesigner)));
            builder.AddCustomAttributes(typeof(TerminalMoveCursor),
                new DesignerAttribute(typeof(GetFieldAtPositionDesigner)));
            builder.AddCustomAttributes(typeof(TerminalSetFieldAtPosition),
                new DesignerAttribute(typeof(SetFieldAtPositionDesigner)));
            builder.AddCustomAttributes(typeof(TerminalWaitTextAtPosition),
                new DesignerAttribute(typeof(SetFieldAtPositionDesigner)));
             builder.AddCustomAttributes(typeof(TerminalSendKeys),
                new DesignerAttribute(typeof(SendKeysDesigner)));
            builder.AddCustomAttributes(typeof(TerminalGetTextAtPosition),
                new DesignerAttribute(typeof(GetTextAtPositionDesigner)));
            builder.AddCustomAttributes(typeof(TerminalGetScreenArea),
                new DesignerAttribute(typeof(GetScreenAreaDesigner)));
            builder.AddCustomAttributes(typeof(TerminalGetColorAtPosition),
                new DesignerAttribute(typeof(GetColorAtPositionDesigner)));

            //Hide deprecated activity
            builder.AddCustomAttributes(typeof(TerminalSession),
                new BrowsableAttribute(false));

            //Overwrite activity names
            builder.AddCustomAttributes(typeof(TerminalWizard),
                new DisplayNameAttribute(UiPath_Terminal_Activities_Design.TerminalSession));

            // These overloads take a member name, so the attribute goes on the Column and Row
            // properties of TerminalGetScreenArea rather than on the type, relabeling those
            // properties StartColumn and StartRow.
            builder.AddCustomAttributes(typeof(TerminalGetScreenArea),
                nameof(TerminalGetScreenArea.Column),
                new DisplayNameAttribute(UiPath_Terminal_Activities_Design.StartColumn));
            builder.AddCustomAttributes(typeof(TerminalGetScreenArea),
                nameof(TerminalGetScreenArea.Row),
                new DisplayNameAttribute(UiPath_Terminal_Activities_Design.StartRow));

            // A '.' in a category string nests it: with resource parts A and B this gives "A.B",
            // and the advanced attribute below gives "A.B.C", which places the advanced activities
            // one level under the general ones. TerminalGetText, TerminalSendKeysSecure and
            // TerminalWizard receive a category in this method but no designer attribute.
            var generalCategoryAttribute = new CategoryAttribute(string.Join(".", UiPath_Terminal_Activities_Design.CategoryAppIntegration, UiPath_Terminal_Activities_Design.CategoryTerminals));
            builder.AddCustomAttributes(typeof(TerminalSetField), generalCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalGetField), generalCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalGetText), generalCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalSendControlKey), generalCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalWaitFieldText), generalCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalWaitScreenText), generalCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalSession), generalCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalWizard), generalCategoryAttribute);

            // Built with interpolation instead of string.Join, but it produces the same
            // dot-separated form with CategoryAdvanced appended.
            var advancedCategoryAttribute = new CategoryAttribute($"{UiPath_Terminal_Activities_Design.CategoryAppIntegration}.{UiPath_Terminal_Activities_Design.CategoryTerminals}.{UiPath_Terminal_Activities_Design.CategoryAdvanced}");
            builder.AddCustomAttributes(typeof(TerminalMoveCursor), advancedCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalSetFieldAtPosition), advancedCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalGetFieldAtPosition), advancedCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalSendKeys), advancedCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalWaitTextAtPosition), advancedCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalGetTextAtPosition), advancedCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalGetScreenArea), advancedCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalSendKeysSecure), advancedCategoryAttribute);
            builder.AddCustomAttributes(typeof(TerminalGetColorAtPosition), advancedCategoryAttribute);
            
            AddDescription(builder);
            // The assembly is taken from TerminalSetField, so only activities defined in that
            // assembly get the relabeled DisplayName property, and one DisplayNameAttribute
            // instance is shared by all of them.
            var assembly = typeof(TerminalSetField).Assembly;
            string propertyName = "DisplayName";
            var attr = new DisplayNameAttribute(UiPath_Terminal_Activities_Design.DisplayName);
            AddDisplayNameToActivities(builder, assembly, propertyName, attr);

            // Every AddCustomAttributes call must run before CreateTable, because only the
            // attributes already in the builder are part of the table that is published here.
            MetadataStore.AddAttributeTable(builder.CreateTable());

            // Runs after the attribute table is published; the classic URI is passed first and the
            // dark URI second.
            ThemeUtils.SetupTheme(_pathToClassicThemeResources,
                                  _pathToDarkThemeResources);

        }
        /// <summary>
        /// Adds one type-level DescriptionAttribute for each activity listed. TerminalWizard takes
        /// the session description, in line with Register giving it the TerminalSession display
        /// name.
        /// </summary>
        private void AddDescription(AttributeTableBuilder builder)
        {
            builder.AddCustomAttributes(typeof(TerminalWizard), new DescriptionAttribute(UiPath_Terminal_Activities_Design.TerminalSessionDescription));
            builder.AddCustomAttributes(typeof(TerminalGetScreenArea), new DescriptionAttribute(UiPath_Terminal_Activities_Design.GetScreenAreaDescription));
            builder.AddCustomAttributes(typeof(TerminalGetText), new DescriptionAttribute(UiPath_Terminal_Activities_Design.GetTextDescription));
            builder.AddCustomAttributes(typeof(TerminalGetTextAtPosition), new DescriptionAttribute(UiPath_Terminal_Activities_Design.GetTextAtPositionDescription));
            builder.AddCustomAttributes(typeof(TerminalGetField), new DescriptionAttribute(UiPath_Terminal_Activities_Design.GetFieldDescription));
            builder.AddCustomAttributes(typeof(TerminalGetFieldAtPosition), new DescriptionAttribute(UiPath_Terminal_Activities_Design.GetFieldAtPositionDescription));
            builder.AddCustomAttributes(typeof(TerminalSetField), new DescriptionAttribute(UiPath_Terminal_Activities_Design.SetFieldDescription));
            builder.AddCustomAttributes(typeof(TerminalSetFieldAtPosition), new DescriptionAttribute(UiPath_Terminal_Activities_Design.SetFieldAtPositionDescription));
            builder.AddCustomAttributes(typeof(TerminalWaitScreenText), new DescriptionAttribute(UiPath_Terminal_Activities_Design.WaitScreenTextDescription));
            builder.AddCustomAttributes(typeof(TerminalWaitTextAtPosition), new DescriptionAttribute(UiPath_Terminal_Activities_Design.WaitTextAtPositionDescription));
            builder.AddCustomAttributes(typeof(TerminalSendKeys), new DescriptionAttribute(UiPath_Terminal_Activities_Design.SendKeysDescription));
            builder.AddCustomAttributes(typeof(TerminalSendKeysSecure), new DescriptionAttribute(UiPath_Terminal_Activities_Design.SendKeysSecureDescription));
            builder.AddCustomAttributes(typeof(TerminalMoveCursor), new DescriptionAttribute(UiPath_Terminal_Activities_Design.MoveCursorDescription));
            builder.AddCustomAttributes(typeof(TerminalSendControlKey), new DescriptionAttribute(UiPath_Terminal_Activities_Design.SendControlKeyDescription));
            builder.AddCustomAttributes(typeof(TerminalWaitFieldText), new DescriptionAttribute(UiPath_Terminal_Activities_Design.WaitFieldTextDescription));
            builder.AddCustomAttributes(typeof(TerminalGetColorAtPosition), new DescriptionAttribute(UiPath_Terminal_Activities_Design.GetColorAtPositionDescription));
        }
        /// <summary>
        /// Puts attr on the member named propertyName for every exported type in assembly that
        /// Activity is assignable from, which includes abstract and indirect subclasses. Activity
        /// declares DisplayName, so that property exists on each of these types. Internal activity
        /// types are skipped, because GetExportedTypes returns only publicly visible types.
        /// </summary>
        private void AddDisplayNameToActivities(AttributeTableBuilder builder, System.Reflection.Assembly assembly, string propertyName, DisplayNameAttribute attr)
        {

            foreach (Type type in assembly.GetExportedTypes().Where(a => typeof(Activity).IsAssignableFrom(a)))
            {
                builder.AddCustomAttributes(type, propertyName, attr);
            }
        }

    }
}
