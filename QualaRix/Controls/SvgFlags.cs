/*
 * Holds country flags as complete, self-contained SVG strings that callers embed directly as
 * markup, so nothing is built at runtime. Each string carries its own viewBox, most 22 by 16 but
 * 60 by 30 for the UK and 190 by 100 for the US, so the host element's size decides how large each
 * flag is drawn.
 */
namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Inline SVG markup for country flags.
    /// </summary>
    internal static class SvgFlags
    {
        /// <summary>
        /// Later elements paint over earlier ones, so the wide white cross must come before the
        /// narrower blue cross laid on top of it.
        /// </summary>
        public const string Norway = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 22 16\"><rect width=\"22\" height=\"16\" fill=\"#BA0C2F\"/><rect y=\"6\" width=\"22\" height=\"4\" fill=\"#fff\"/><rect x=\"6\" width=\"4\" height=\"16\" fill=\"#fff\"/><rect y=\"7\" width=\"22\" height=\"2\" fill=\"#00205B\"/><rect x=\"7\" width=\"2\" height=\"16\" fill=\"#00205B\"/></svg>";
        /// <summary>
        /// The stripes are clipped through clipPath ids s and t, which are referenced by url()
        /// inside this same string, so renaming an id also means renaming every reference to it.
        /// </summary>
        public const string UnitedKingdom = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 60 30\"><clipPath id=\"s\"><path d=\"M0,0 v30 h60 v-30 z\"/></clipPath><clipPath id=\"t\"><path d=\"M30,15 h30 v15 z v15 h-30 z h-30 v-15 z v-15 h30 z\"/></clipPath><g clip-path=\"url(#s)\"><path d=\"M0,0 v30 h60 v-30 z\" fill=\"#012169\"/><path d=\"M0,0 L60,30 M60,0 L0,30\" stroke=\"#fff\" stroke-width=\"6\"/><path d=\"M0,0 L60,30 M60,0 L0,30\" clip-path=\"url(#t)\" stroke=\"#C8102E\" stroke-width=\"4\"/><path d=\"M30,0 v30 M0,15 h60\" stroke=\"#fff\" stroke-width=\"10\"/><path d=\"M30,0 v30 M0,15 h60\" stroke=\"#C8102E\" stroke-width=\"6\"/></g></svg>";
        /// <summary>
        /// Stars are drawn as text characters at font size 4, so their shape follows whatever font
        /// renders the text; the stripe y offsets step by about 7.69, which is 100 divided by 13.
        /// </summary>
        public const string UnitedStates = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 190 100\"><rect width=\"190\" height=\"100\" fill=\"#B22234\"/><g fill=\"#fff\"><rect y=\"7.69\" width=\"190\" height=\"7.69\"/><rect y=\"23.08\" width=\"190\" height=\"7.69\"/><rect y=\"38.46\" width=\"190\" height=\"7.69\"/><rect y=\"53.85\" width=\"190\" height=\"7.69\"/><rect y=\"69.23\" width=\"190\" height=\"7.69\"/><rect y=\"84.62\" width=\"190\" height=\"7.69\"/></g><rect width=\"76\" height=\"53.85\" fill=\"#3C3B6E\"/><g fill=\"#fff\" font-size=\"4\"><text x=\"6\" y=\"8\">★</text><text x=\"18\" y=\"8\">★</text><text x=\"30\" y=\"8\">★</text><text x=\"42\" y=\"8\">★</text><text x=\"54\" y=\"8\">★</text><text x=\"66\" y=\"8\">★</text><text x=\"12\" y=\"16\">★</text><text x=\"24\" y=\"16\">★</text><text x=\"36\" y=\"16\">★</text><text x=\"48\" y=\"16\">★</text><text x=\"60\" y=\"16\">★</text><text x=\"6\" y=\"24\">★</text><text x=\"18\" y=\"24\">★</text><text x=\"30\" y=\"24\">★</text><text x=\"42\" y=\"24\">★</text><text x=\"54\" y=\"24\">★</text><text x=\"66\" y=\"24\">★</text><text x=\"12\" y=\"32\">★</text><text x=\"24\" y=\"32\">★</text><text x=\"36\" y=\"32\">★</text><text x=\"48\" y=\"32\">★</text><text x=\"60\" y=\"32\">★</text><text x=\"6\" y=\"40\">★</text><text x=\"18\" y=\"40\">★</text><text x=\"30\" y=\"40\">★</text><text x=\"42\" y=\"40\">★</text><text x=\"54\" y=\"40\">★</text><text x=\"66\" y=\"40\">★</text><text x=\"12\" y=\"48\">★</text><text x=\"24\" y=\"48\">★</text><text x=\"36\" y=\"48\">★</text><text x=\"48\" y=\"48\">★</text><text x=\"60\" y=\"48\">★</text></g></svg>";
        /// <summary>
        /// The cross is two overlapping rectangles painted over the blue field in fill order, with
        /// no separate outline layer.
        /// </summary>
        public const string Sweden = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 22 16\"><rect width=\"22\" height=\"16\" fill=\"#006AA7\"/><rect y=\"6\" width=\"22\" height=\"4\" fill=\"#FECC02\"/><rect x=\"6\" width=\"4\" height=\"16\" fill=\"#FECC02\"/></svg>";
        /// <summary>
        /// Each band is 5.33 high, about 16 divided by 3, so the three bands together fill the
        /// 16-unit height.
        /// </summary>
        public const string Germany = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 22 16\"><rect width=\"22\" height=\"5.33\" fill=\"#000\"/><rect y=\"5.33\" width=\"22\" height=\"5.33\" fill=\"#DD0000\"/><rect y=\"10.67\" width=\"22\" height=\"5.33\" fill=\"#FFCC00\"/></svg>";
        /// <summary>
        /// The same thirds split applies across the width: 7.33 is about 22 divided by 3.
        /// </summary>
        public const string France = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 22 16\"><rect width=\"7.33\" height=\"16\" fill=\"#002395\"/><rect x=\"7.33\" width=\"7.33\" height=\"16\" fill=\"#fff\"/><rect x=\"14.67\" width=\"7.33\" height=\"16\" fill=\"#ED2939\"/></svg>";
        /// <summary>
        /// Bands of 4, 8 and 4 add up to the 16-unit height, making the middle band twice as tall
        /// as each outer one.
        /// </summary>
        public const string Spain = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 22 16\"><rect width=\"22\" height=\"4\" fill=\"#AA151B\"/><rect y=\"4\" width=\"22\" height=\"8\" fill=\"#F1BF00\"/><rect y=\"12\" width=\"22\" height=\"4\" fill=\"#AA151B\"/></svg>";
        /// <summary>
        /// Every star polygon takes its fill from the enclosing group, so changing that single fill
        /// recolors all the stars.
        /// </summary>
        public const string China = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 22 16\"><rect width=\"22\" height=\"16\" fill=\"#DE2910\"/><g fill=\"#FFDE00\"><polygon points=\"4.4,2.4 5.2,4.8 7.7,4.8 5.7,6.3 6.4,8.7 4.4,7.2 2.4,8.7 3.1,6.3 1.1,4.8 3.6,4.8\"/><polygon points=\"9.6,1.2 10,2.2 9,2.7 9.8,2 9.2,1.1\"/><polygon points=\"11.6,2.8 11.7,3.9 10.7,3.9 11.5,3.3 11.1,2.4\"/><polygon points=\"11.6,5.2 11.3,6.2 10.5,5.7 11.5,5.6 11.3,4.6\"/><polygon points=\"9.6,7 9.9,7.9 9.1,7.3 10,7.5 9.4,6.7\"/></g></svg>";
    }
}
