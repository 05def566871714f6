/*
 * Supplies the application's base font and fonts derived from it. Standard returns the system
 * default font, or a 14-point font of the same family when Enlarge is true. The extension methods
 * scale any font by a ratio to 9, and Create turns a text description into a font: a named system
 * font, one of the scale names applied to a given font, or a comma-separated family, size and
 * style. CreateFrom applies Create to Standard, so it follows the current Enlarge setting.
 */
using System;
using System.Drawing;

namespace BelsaVo
{
    public static class FontHelper
    {
        /// <summary>
        /// Built once, when the class is first used, from the default font's family at 14 points.
        /// </summary>
        static Font Standard_Enlarge = new Font(SystemFonts.DefaultFont.FontFamily, 14f);

        public static bool Enlarge { get; set; }

        public static Font Standard
        {
            get
            {
                return Enlarge ? Standard_Enlarge : SystemFonts.DefaultFont;
            }
        }

        public static Font Tiny(this Font standardFont)
        {
            // Sizes are fractions of 9: a 9-point font gives 6 here, 8 for Small, 12 for Large,
            // and 14, 18 and 24 for the larger sizes; a 14-point font gives about 9.33 here. Each
            // call returns a new Font that belongs to the caller.
            return new Font(standardFont.FontFamily, standardFont.Size * 6 / 9F);
        }

        public static Font Small(this Font standardFont)
        {
            return new Font(standardFont.FontFamily, standardFont.Size * 8 / 9F);
        }

        public static Font Large(this Font standardFont)
        {
            return new Font(standardFont.FontFamily, standardFont.Size * 12 / 9F);
        }

        public static Font XLarge(this Font standardFont)
        {
            return new Font(standardFont.FontFamily, standardFont.Size * 14 / 9F);
        }
         
        public static Font XXLarge(this Font standardFont)
        {
            return new Font(standardFont.FontFamily, standardFont.Size * 18 / 9F);
        }

        public static Font XXXLarge(this Font standardFont)
        {
            return new Font(standardFont.FontFamily, standardFont.Size * 24 / 9F);
        }

        public static Font Bold(this Font standardFont)
        {
            return new Font(standardFont, FontStyle.Bold);
        }

        public static Font LargeBold(this Font standardFont)
        {
            return new Font(standardFont.FontFamily, standardFont.Size * 12 / 9F, FontStyle.Bold);
        }

        public static Font CreateFrom(string fontText)
        {
            return Create(Standard, fontText);
        }

        public static Font Create(this Font standardFont,string fontText)
        {
            // These names map to SystemFonts properties by appending Font, e.g. "Menu" becomes
            // "MenuFont", and the result does not use standardFont.
            switch (fontText)
            {
                case "Caption":
                case "Default":
                case "Dialog":
                case "IconTitle":
                case "Menu":
                case "MessageBox":
                case "SmallCaption":
                case "Status":
                    return SystemFonts.GetFontByName(fontText + "Font");
                case "Tiny":
                    return Tiny(standardFont);
                case "Small":
                    return Small(standardFont);
                case "Large":
                    return Large(standardFont);
                case "XLarge":
                    return XLarge(standardFont);
                case "XXLarge":
                    return XXLarge(standardFont);
                case "XXXLarge":
                    return XXXLarge(standardFont);
                case "Bold":
                    return Bold(standardFont);
                case "LargeBold":
                    return LargeBold(standardFont);
            } 
                // Any other text is split on commas: "12" gives the base family at 12 points and
                // "Bold" the base font in that style; "Arial,12" or "Arial,Bold" names a family;
                // "Arial,12,Bold" gives all three. Sizes are read with float.TryParse in the
                // current culture.
                var subs = fontText.Split(',');
                var fname = subs[0];
                if (subs.Length == 1)
                {
                    float f2;
                    if (float.TryParse(fontText, out f2))
                        return new Font(standardFont.FontFamily, f2);
                    var fontStyle = Parser.ToEnum<FontStyle>(fontText, FontStyle.Regular);
                    // A style that comes back as Regular is treated as unrecognised, so text such
                    // as "Regular" or an unknown word falls through to the exception.
                    if (fontStyle != FontStyle.Regular)
                        return new Font(standardFont, fontStyle);
                }
                else if (subs.Length == 2)
                {
                    float f22;
                    if (float.TryParse(subs[1], out f22))
                        return new Font(fname, f22);
                    var fontStyle = Parser.ToEnum<FontStyle>(subs[1], FontStyle.Regular);
                    if (fontStyle != FontStyle.Regular)
                        return new Font(fname, standardFont.Size, fontStyle);

                }
                else if (subs.Length == 3)
                {
                    var fontStyle = Parser.ToEnum<FontStyle>(subs[2], FontStyle.Regular);
                    float fname2;
                    // The three-part form needs both a non-Regular style and a numeric size.
                    if (fontStyle != FontStyle.Regular && float.TryParse(subs[1], out fname2))
                        return new Font(fname, fname2, fontStyle);
                }
            // Reached by any text that no rule above matches, including text with four or more
            // parts.
            throw Gbl.Exception("无法识别的字体名称：" + fontText);
        } 
    }
}
