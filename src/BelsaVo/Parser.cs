/*
 * Converts setting text into drawing, numeric, date, boolean, enum and type values, with
 * comma-separated fields for compound values. Most methods return an empty or default value for
 * null or empty text, and the compound parsers call Gbl.Break before returning that default when
 * the field count is wrong, while a bad number inside a field still throws from Parse. ToV2,
 * ToSizeF and ToSize reuse the point parsers, and FromType pairs with ToType to turn a type
 * keyword plus text into a typed value.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
 
 
 
namespace BelsaVo
{
    public  static class Parser
    {
        public static PointF ToV2(String pointText)
        {
            return ToPointF(pointText);
        }

        /// <summary>
        /// Fields follow the Rectangle constructor order x,y,width,height, e.g. "10,20,100,50"
        /// gives a rectangle at (10,20) sized 100 by 50; a field count other than four returns
        /// Rectangle.Empty.
        /// </summary>
        public static Rectangle ToRect(String rectText)
        {
            if (string.IsNullOrEmpty(rectText)) return Rectangle.Empty;
            var ss = rectText.Split(',');
            if (ss.Length != 4)
            {
                Gbl.Break();
                return Rectangle.Empty;
            }
            return new Rectangle(int.Parse(ss[0]), int.Parse(ss[1]), int.Parse(ss[2]), int.Parse(ss[3]));
        }
        public static RectangleF ToRectF(String rectText)
        {
            // Rectangle.Empty converts implicitly to RectangleF, so empty and malformed text give
            // a zero float rectangle.
            if (string.IsNullOrEmpty(rectText)) return Rectangle.Empty;
            var ss = rectText.Split(',');
            if (ss.Length != 4)
            {
                Gbl.Break();
                return Rectangle.Empty;
            }
            return new RectangleF(float.Parse(ss[0]), float.Parse(ss[1]), float.Parse(ss[2]), float.Parse(ss[3]));
        }

        /// <summary>
        /// 从字符串返回Margin对象
        /// </summary>
        public static Margins ToMargins(String marginsText)
        {
            if (string.IsNullOrEmpty(marginsText)) return new Margins();
            var ss = marginsText.Split(',');
            if (ss.Length != 4)
            {
                Gbl.Break();
                return new Margins();
            }
            // Fields are taken in the Margins constructor order left,right,top,bottom.
            return new Margins(
                int.Parse(ss[0]),
                int.Parse(ss[1]),
                int.Parse(ss[2]),
                int.Parse(ss[3]));
        }
        public static PointF ToPointF(String pointText)
        {
            if (string.IsNullOrEmpty(pointText)) return PointF.Empty;
            // Either a comma or an asterisk separates the two values, so "3,4" and "800*600" both
            // split into two parts; mixed text like "1,2*3" splits into three and is rejected.
            var ss = pointText.Split(',', '*');
            if (ss.Length != 2)
            {
                Gbl.Break();
                return PointF.Empty;
            }
            return new PointF(float.Parse(ss[0]), float.Parse(ss[1]));
        }
        public static Point ToPoint(String pointText)
        {
            if (string.IsNullOrEmpty(pointText)) return Point.Empty;
            var ss = pointText.Split(',', '*');
            if (ss.Length != 2)
            {
                Gbl.Break();
                return Point.Empty;
            }
            return new Point(int.Parse(ss[0]), int.Parse(ss[1]));
        }
        public static SizeF ToSizeF(String sizeText)
        {
            // Width and height come from the point's X and Y, so "800*600" gives 800 by 600 and
            // invalid text gives a zero size.
            return new SizeF(ToPointF(sizeText));
        }
        public static Size ToSize(String sizeText)
        {
            return new Size(ToPoint(sizeText));
        }
        public static DateTime ToDateTime(String dateTimeText)
        {
            if (string.IsNullOrEmpty(dateTimeText)) return DateTime.MinValue;
            DateTime dt;
            return DateTime.TryParse(dateTimeText, out dt) ? dt : DateTime.MinValue;
        }
        public static double ToDouble(String doubleText)
        {
            if (string.IsNullOrEmpty(doubleText)) return 0D;

            double dd;
            if (double.TryParse(doubleText, out dd)) return dd;

            Gbl.Break();
            return 0D;
        }

        public static decimal ToDecimal(String decimalText, decimal defValue = 0M)
        {
            // A lone "-" is read like empty text and yields defValue rather than counting as a
            // parse failure.
            if (string.IsNullOrEmpty(decimalText) || decimalText == "-") return defValue;
            decimal dd;
            if (decimal.TryParse(decimalText, out dd)) return dd;

            Gbl.Break();
            return defValue;
        }
        public static float ToFloat(String floatText, float defValue = 0F)
        {
            // Unlike ToDecimal, a failed parse returns defValue without calling Gbl.Break; ToInt
            // behaves the same way.
            if (string.IsNullOrEmpty(floatText)) return defValue;
            float dd;
            if (float.TryParse(floatText, out dd)) return dd;
            return defValue;
        }

        public static int ToInt(String intText, int defValue = 0)
        {
            if (string.IsNullOrEmpty(intText)) return defValue;
            int dd;
            if (int.TryParse(intText, out dd)) return dd;
            return defValue;
        }

        public static bool ToBool(String boolText)
        {
            if (string.IsNullOrEmpty(boolText)) return false;
            // ToUpper makes matching case-insensitive, so "true" and "y" give true, but any
            // unlisted text such as "yes" gives false.
            switch (boolText.ToUpper())
            {
                case "T":
                case "1":
                case "Y":
                case "TRUE":
                case "是":
                    return true;
                default:
                    return false;
            }
        }
        public static bool ToBoolDefaultTrue(String boolText)
        {
            // The inverse of ToBool: empty and unlisted text give true, so "no" reads as true and
            // only the listed tokens give false.
            if (string.IsNullOrEmpty(boolText)) return true;
            switch (boolText.ToUpper())
            {
                case "F":
                case "0":
                case "N":
                case "FALSE":
                case "否":
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// 解析颜色表达式：格式AAA或r,g,b或a,r,g,b
        /// </summary>
        public static Color ToColorD(String colorText)
        {
            // One field is a color name for Color.FromName, e.g. "Red"; three are r,g,b with full
            // alpha; four are a,r,g,b with alpha first. byte.Parse limits each part to 0..255 and
            // throws otherwise, and two or five fields give White.
            if (string.IsNullOrEmpty(colorText)) return Color.White;
            var ss = colorText.Split(',');
            if (ss.Length == 1) return Color.FromName(colorText);
            if (ss.Length != 3 && ss.Length != 4) return Color.White;
            if (ss.Length == 3) return Color.FromArgb(byte.Parse(ss[0]), byte.Parse(ss[1]), byte.Parse(ss[2]));
            return Color.FromArgb(byte.Parse(ss[0]), byte.Parse(ss[1]), byte.Parse(ss[2]), byte.Parse(ss[3]));
        }

        public static Color ToColorD(int r, int g, int b)
        {
            return Color.FromArgb(r, g, b);
        }
        public static Color ToColorD(int a, int r, int g, int b)
        {
            return Color.FromArgb(a, r, g, b);
        }

        public static StringFormat ToStringFormat(String txt)
        {
            // Empty or unknown alignment text falls back to TextAlignType.左上 before StringFormat()
            // builds the format.
            return ToEnum<TextAlignType>(txt, TextAlignType.左上).StringFormat();
        }

        public static T ToEnum<T>(String enumTypeText, T defValue = default(T))
        {
            if (string.IsNullOrEmpty(enumTypeText)) return defValue;
            try
            {
                // Enum.Parse here is case-sensitive and also accepts numeric strings; only
                // ArgumentException is caught, so an OverflowException from a too-large number
                // propagates.
                return (T)Enum.Parse(typeof(T), enumTypeText);
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Warning: Parser.ToEnum<" + typeof(T) + "> 无法解释的信息：" + enumTypeText);
                return defValue;
            }
        }
        public static Boolean TryEnum<T>(String enumTypeText, out T val)
        {
            // Only exact member names pass, so numeric text, different case and null return false,
            // and the ToEnum call that follows cannot fail.
            if (Enum.GetNames(typeof(T)).Contains(enumTypeText))
            {
                val=ToEnum<T>(enumTypeText);
                return true;
            }
            val = default(T);
            return false;
        }

        public static Object FromType(String text, Type type)
        {
            // Handles the five types ToType can return and throws for any other; parse failures
            // become zero through the helpers' defaults.
            if (type == typeof(String)) return text;
            if (type == typeof(Int32)) return ToInt(text, 0);
            if (type == typeof(Decimal)) return ToDecimal(text, 0M);
            if (type == typeof(Single)) return ToFloat(text, 0F);
            if (type == typeof(Double)) return ToDouble(text);
            throw Gbl.Exception();
        }
        public static Type ToType(String typeText)
        {
            // Keywords are case-sensitive short names, e.g. "Int" maps to Int32 and "Float" to
            // Single, while "int" or "Int32" throw.
            switch (typeText)
            {
                case "String":
                    return typeof(String);
                case "Int":
                    return typeof(Int32);
                case "Decimal":
                    return typeof(Decimal);
                case "Float":
                    return typeof(Single);
                case "Double":
                    return typeof(Double);
                default:
                    throw Gbl.Exception();
            }
        }
        public static T ToObject<T>(String standardText)
        {
            var cvt = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            try
            {
                // Any conversion exception goes to Gbl.Break and default(T) is returned, so
                // callers cannot tell a failure from a genuine default value.
                return (T)cvt.ConvertFromString(standardText);
            }
            catch (Exception ex)
            {
                Gbl.Break(ex.GetExceptionMsg());
                return default(T);
            }
        }

        public static String FromComplexText(String txt, String part)
        {
            // Reads "key:value" sections split by commas, e.g. ("w:10,h:20", "h") returns "20";
            // the first matching key wins and a missing key gives null. A section with no colon
            // whose text equals part throws IndexOutOfRangeException.
            var sections = txt.Split(',');
            foreach (var s in sections)
            {
                var lr = s.Split(':');
                if (lr[0] == part) return lr[1];
            }
            return null;
        }
    }
}
