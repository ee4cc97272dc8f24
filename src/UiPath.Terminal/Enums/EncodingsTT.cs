/*
 * Encoding choices; most members are named IBM followed by their own numeric value.
 */
namespace UiPath.Terminal.Enums
{
    public enum EncodingsTT
    {
        /// <summary>
        /// 037 is an ordinary decimal literal (C# has no octal literals), so the value is 37.
        /// </summary>
        IBM037 = 037,
        /// <summary>
        /// The _2 members hold a different number from the one in their base name: 20037 here, and
        /// 932 for IBM930_2.
        /// </summary>
        IBM037_2 = 20037,
        IBM273 = 273,
        IBM277 = 277,
        IBM278 = 278,
        IBM280 = 280,
        IBM284 = 284,
        IBM285 = 285,
        IBM297 = 297,
        IBM420 = 420,
        IBM423 = 423,
        IBM424 = 424,
        IBM500 = 500,
        IBM833 = 833,
        IBM870 = 870,
        IBM871 = 871,
        IBM875 = 875,
        IBM880 = 880,
        IBM924 = 924,
        IBM930 = 930,
        IBM930_2 = 932,
        IBM939 = 939,
        IBM1025 = 1025,
        IBM1026 = 1026,
        IBM1047 = 1047,
        IBM1140 = 1140,
        IBM1141 = 1141,
        IBM1142 = 1142,
        IBM1143 = 1143,
        IBM1144 = 1144,
        IBM1145 = 1145,
        IBM1146 = 1146,
        IBM1147 = 1147,
        IBM1148 = 1148,
        IBM1149 = 1149,
        IBM1155 = 1155,
        IBM2975 = 2975,
        IBM2978 = 2978,
        IBM2979 = 2979,
        /// <summary>
        /// ASCII is 0, so default(EncodingsTT) and any unset field of this type hold ASCII.
        /// </summary>
        ASCII = 0,
    }
}
