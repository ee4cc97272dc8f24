/*
 * A XAML markup extension that turns an enum type into an array of value and description pairs.
 * The type is checked once in the constructor. ProvideValue then lists each member of the enum, or
 * of a nullable enum's underlying type, and GetDescription labels each one from its
 * DescriptionAttribute, falling back to the member's name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace UiPath.Terminal.Helpers
{
    public class EnumerationExtension : MarkupExtension
  {
      private Type _enumType;

      public EnumerationExtension(Type enumType)
    {
          EnumType = enumType is not null ? enumType : throw new ArgumentNullException(nameof(enumType));
      }

      public Type EnumType
    {
          get => _enumType;
          private set
        {
              // Setting the same type again does nothing.
              if (_enumType == value)
            return;
              // Nullable enums are accepted by checking their underlying type, which ProvideValue
              // and GetDescription then read the members of.
              if (!(Nullable.GetUnderlyingType(value) ?? value).IsEnum)
                  throw new ArgumentException(Properties.UiPath_Terminal.EnumTypeException);
              _enumType = value;
          }
      }

      public override object ProvideValue(IServiceProvider serviceProvider)
    {
          return Enum.GetValues(Nullable.GetUnderlyingType(EnumType) ?? EnumType).Cast<object>().Select(enumValue => new EnumerationMember
        {
              Value = enumValue,
              Description = GetDescription(enumValue)
          }).ToArray();
      }
      
    private string GetDescription(object enumValue)
    {
          // Looking up typeof(DescriptionAttribute) also matches subclasses such as
          // LocalizedDescriptionAttribute, so localized text is used when present.
          return (Nullable.GetUnderlyingType(EnumType) ?? EnumType).GetField(enumValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() is DescriptionAttribute attr
            ? attr.Description
            : enumValue.ToString();
      }

      public class EnumerationMember
      {
          public string Description { get; set; }
          public object Value { get; set; }
      }
  }
}
