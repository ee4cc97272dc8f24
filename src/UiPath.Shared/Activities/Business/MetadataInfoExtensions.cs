/*
 * Reads string values from the MetadataInfoAttribute entries attached to a workflow designer
 * ModelProperty, filtered by key and optionally by type, with two shortcuts for the DependsOn and
 * RealType keys.
 */
using System;
using System.Activities.Presentation.Model;
using System.Collections.Generic;
using System.Linq;

namespace UiPath.Shared.Activities.Business
{
    internal static class MetadataInfoExtensions
    {
        public static IEnumerable<string> GetDependsOnPropertyName(this ModelProperty property, string type = null) => property.GetInfoFromAttribute(SharedMetadataInfoKeys.DependsOn, type: type);

        /// <summary>
        /// Takes the first matching value in attribute order, or null when none matches.
        /// </summary>
        public static string GetRealType(this ModelProperty property) => property.GetInfoFromAttribute(SharedMetadataInfoKeys.RealType).FirstOrDefault();

        internal static IEnumerable<string> GetInfoFromAttribute(this ModelProperty property, string key, string type = null)
        {
            var attributes = property?.Attributes;
            // A null property or attribute collection yields an empty sequence rather than an
            // exception.
            if (attributes == null)
            {
                return Enumerable.Empty<string>();
            }

            var result = new List<string>();
            foreach (var attribute in attributes)
            {
                // Key comparison is exact and case-sensitive; other attribute kinds are skipped.
                if (attribute is MetadataInfoAttribute metadataInfo && metadataInfo.Key == key)
                {
                    var value = metadataInfo.Value;
                    // A null type disables type filtering. Otherwise the attribute's Type must
                    // match exactly, and duplicate values are all kept.
                    if (type == null)
                    {
                        result.Add(value);
                        continue;
                    }

                    if (type == metadataInfo.Type)
                    {
                        result.Add(value);
                        continue;
                    }
                }
            }

            return result;
        }
    }
}
