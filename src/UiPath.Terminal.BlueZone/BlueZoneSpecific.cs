/*
 * Translates values between the UiPath terminal model and BlueZone types. A UiPath TerminalType is
 * first mapped to a BZTerminalType, and that result can then be turned into a byte code of 0, 1 or
 * 2 by the extension method. Field colors are mapped to System.Drawing colors. Each mapping throws
 * an Exception with a resource message for any value it has no case for.
 */
using System;
using System.Drawing;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Properties;

namespace UiPath.Terminal.BlueZone
{
    public static class BlueZoneSpecific
    {
        /// <summary>
        /// Only Mainframe, IBMi and BlueZoneVT are accepted; any other terminal type throws.
        /// </summary>
        public static BZTerminalType FromUiPathTerminalType(TerminalType terminalType)
        {
            switch(terminalType)
            {
                case TerminalType.Mainframe:
                    return BZTerminalType.BZMainframe;
                case TerminalType.IBMi:
                    return BZTerminalType.BZiSeries;
                case TerminalType.BlueZoneVT:
                    return BZTerminalType.BZVT;
                default:
                    throw new Exception(UiPath_Terminal.InvalidTerminalTypeException);
            }
        }

        /// <summary>
        /// Chaining with FromUiPathTerminalType gives, for example, IBMi to BZiSeries to 1.
        /// </summary>
        public static byte GetConnectToHostTerminalType(this BZTerminalType terminalType)
        {
            switch (terminalType)
            {
                case BZTerminalType.BZMainframe:
                    return 0;
                case BZTerminalType.BZiSeries:
                    return 1;
                case BZTerminalType.BZVT:
                    return 2;
                default:
                    throw new Exception(UiPath_Terminal.InvalidTerminalTypeException);
            }
        }

        public static Color ConvertColor(this BZFieldColors screenColor)
        {
            switch (screenColor)
            {
                case BZFieldColors.FieldColor_Blue:
                    return Color.Blue;
                case BZFieldColors.FieldColor_Cyan:
                    return Color.Cyan;
                case BZFieldColors.FieldColor_Green:
                    return Color.Green;
                case BZFieldColors.FieldColor_Magenta:
                    return Color.Magenta;
                // A field with no color is given light blue rather than an empty color.
                case BZFieldColors.FieldColor_None:
                    return Color.LightBlue;
                case BZFieldColors.FieldColor_Red:
                    return Color.Red;
                case BZFieldColors.FieldColor_White:
                    return Color.White;
                case BZFieldColors.FieldColor_Yellow:
                    return Color.Yellow;
                default:
                    throw new Exception(UiPath_Terminal.InvalidColorException);
            }
        }
    }
}
