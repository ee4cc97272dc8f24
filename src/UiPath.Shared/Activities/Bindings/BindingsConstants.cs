/*
 * Groups the string keys that describe activity bindings: the kinds of binding, the property names
 * a binding records, and the bindings format version. Every value is a static readonly field.
 * Callers therefore read it at run time instead of getting a compiled-in copy, and it cannot be
 * used as a switch case label or an attribute argument.
 */
namespace UiPath.Shared.Activities.Bindings
{
    internal static class BindingsConstants
    {
        /// <summary>
        /// Connection, Property and EventTrigger have exactly the same text as the const fields in
        /// ConnectionBindingsConstants, so a change to one set must be made in the other as well.
        /// </summary>
        public static class BindingTypes
        {
            public static readonly string Connection = "Connection";
            public static readonly string Property = "Property";
            public static readonly string EventTrigger = "EventTrigger";
            public static readonly string TimeTrigger = "TimeTrigger";
            public static readonly string QueueTrigger = "QueueTrigger";
            public static readonly string UIAConnection = "UIAConnection";
        }
        /// <summary>
        /// The names mix camelCase (name, folderPath) with PascalCase (Secondary, ConnectionName
        /// and the rest). The exact letter case is part of each value, so keep it when adding or
        /// comparing keys.
        /// </summary>
        public static class PropertyContracts
        {
            public static readonly string Name = "name";
            public static readonly string FolderPath = "folderPath";
            public static readonly string Secondary = "Secondary";
            public static readonly string ConnectionName = "ConnectionName";
            public static readonly string ConnectionId = "ConnectionId";
            public static readonly string Connector = "Connector";
            public static readonly string ParentResourceKey = "ParentResourceKey";
            public static readonly string BindingsKey = "BindingsKey";
            public static readonly string UseConnectionService = "UseConnectionService";
            public static readonly string Operation = "Operation";
            public static readonly string ObjectName = "ObjectName";
            public static readonly string FilterExpression = "FilterExpression";
            public static readonly string ActivityName = "ActivityName";
            public static readonly string BindingsVersion = "BindingsVersion";
        }
        public static class BindingsVersions
        {
            /// <summary>
            /// The version is held as the string "2.1", not as a number.
            /// </summary>
            public static readonly string V2_1 = "2.1";
        }
    }
}
