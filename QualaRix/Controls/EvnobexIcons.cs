/*
 * Supplies icon CSS class strings for two icon sets as compile-time constants, grouped in two
 * nested static classes, one per set. Nothing here computes anything or holds state. Callers put a
 * value straight into an element's class attribute, and the matching icon stylesheet must be on
 * the page for the class to show anything. The two sets do not share a member list: the same glyph
 * often has a different name in each, and some members exist in only one set, so switching sets
 * means mapping names, not just swapping the nested class. Because the values are const, they are
 * copied into calling assemblies at compile time, so changing one needs those callers rebuilt.
 */
namespace Evnobex.Components.Controls;

/// <summary>
/// String constants for the default iconography: Bootstrap Icons and Font Awesome CSS classes.
/// </summary>
public static class EvnobexIcons
{
    /// <summary>Bootstrap Icons CSS classes.</summary>
    public static class Bootstrap
    {
        /// <summary>
        /// Each value is a full class list, the base "bi" plus the icon class, ready to place in a
        /// class attribute.
        /// </summary>
        public const string House = "bi bi-house";
        /// <summary>
        /// Fill variants add -fill to the outline class, and the member without the suffix is the
        /// outline form; for example, House gives "bi bi-house" and HouseFill gives "bi
        /// bi-house-fill".
        /// </summary>
        public const string HouseFill = "bi bi-house-fill";
        public const string ArrowLeft = "bi bi-arrow-left";
        public const string ArrowRight = "bi bi-arrow-right";
        public const string ArrowUp = "bi bi-arrow-up";
        public const string ArrowDown = "bi bi-arrow-down";
        public const string ChevronLeft = "bi bi-chevron-left";
        public const string ChevronRight = "bi bi-chevron-right";
        public const string ChevronUp = "bi bi-chevron-up";
        public const string ChevronDown = "bi bi-chevron-down";
        public const string Search = "bi bi-search";
        /// <summary>
        /// The Align members are named for alignment but point to the text-left, text-center and
        /// text-right glyphs, so searching the set for an align class finds nothing.
        /// </summary>
        public const string AlignLeft = "bi bi-text-left";
        public const string AlignCenter = "bi bi-text-center";
        public const string AlignRight = "bi bi-text-right";
        public const string Plus = "bi bi-plus";
        public const string PlusCircle = "bi bi-plus-circle";
        public const string PlusCircleFill = "bi bi-plus-circle-fill";
        /// <summary>
        /// This set's minus glyph is named Dash, while the Font Awesome set names its counterpart
        /// Minus.
        /// </summary>
        public const string Dash = "bi bi-dash";
        /// <summary>
        /// X is the close glyph here; the Font Awesome set uses Xmark and CircleXmark for the same
        /// idea, with the circle word first.
        /// </summary>
        public const string X = "bi bi-x";
        public const string XCircle = "bi bi-x-circle";
        public const string XCircleFill = "bi bi-x-circle-fill";
        public const string Check = "bi bi-check";
        public const string CheckCircle = "bi bi-check-circle";
        public const string CheckCircleFill = "bi bi-check-circle-fill";
        public const string Pencil = "bi bi-pencil";
        public const string PencilFill = "bi bi-pencil-fill";
        public const string Trash = "bi bi-trash";
        public const string TrashFill = "bi bi-trash-fill";
        /// <summary>
        /// List and Grid correspond to Bars and TableCells in the Font Awesome set.
        /// </summary>
        public const string List = "bi bi-list";
        public const string Grid = "bi bi-grid";
        public const string GridFill = "bi bi-grid-fill";
        /// <summary>
        /// The name and the class differ here: Filter maps to the funnel glyph.
        /// </summary>
        public const string Filter = "bi bi-funnel";
        /// <summary>
        /// Only the two directional sort glyphs exist here; the Font Awesome set also has a plain
        /// Sort.
        /// </summary>
        public const string SortDown = "bi bi-sort-down";
        public const string SortUp = "bi bi-sort-up";
        /// <summary>
        /// ThreeDots and ThreeDotsVertical pair with Ellipsis and EllipsisVertical in the other
        /// set.
        /// </summary>
        public const string ThreeDots = "bi bi-three-dots";
        public const string ThreeDotsVertical = "bi bi-three-dots-vertical";
        public const string Gear = "bi bi-gear";
        public const string GearFill = "bi bi-gear-fill";
        public const string Play = "bi bi-play";
        public const string PlayFill = "bi bi-play-fill";
        public const string Pause = "bi bi-pause";
        public const string PauseFill = "bi bi-pause-fill";
        public const string Stop = "bi bi-stop";
        public const string StopFill = "bi bi-stop-fill";
        public const string Camera = "bi bi-camera";
        public const string CameraFill = "bi bi-camera-fill";
        /// <summary>
        /// File icons use the earmark variants of the set.
        /// </summary>
        public const string File = "bi bi-file-earmark";
        public const string FileFill = "bi bi-file-earmark-fill";
        public const string FileText = "bi bi-file-earmark-text";
        public const string FileTextFill = "bi bi-file-earmark-text-fill";
        public const string Folder = "bi bi-folder";
        public const string FolderFill = "bi bi-folder-fill";
        public const string Clipboard = "bi bi-clipboard";
        /// <summary>
        /// Save maps to the floppy glyph.
        /// </summary>
        public const string Save = "bi bi-floppy";
        /// <summary>
        /// Chat, Telephone, Person and People map to Comment, Phone, User and Users in the Font
        /// Awesome set.
        /// </summary>
        public const string Chat = "bi bi-chat";
        public const string ChatFill = "bi bi-chat-fill";
        public const string Envelope = "bi bi-envelope";
        public const string EnvelopeFill = "bi bi-envelope-fill";
        public const string Telephone = "bi bi-telephone";
        public const string TelephoneFill = "bi bi-telephone-fill";
        public const string Person = "bi bi-person";
        public const string PersonFill = "bi bi-person-fill";
        public const string People = "bi bi-people";
        public const string PeopleFill = "bi bi-people-fill";
        /// <summary>
        /// Names in this set put the shape last (InfoCircle), while the Font Awesome names put it
        /// first (CircleInfo), so code that matches members across the two sets must allow for this
        /// order.
        /// </summary>
        public const string InfoCircle = "bi bi-info-circle";
        public const string InfoCircleFill = "bi bi-info-circle-fill";
        public const string ExclamationTriangle = "bi bi-exclamation-triangle";
        public const string ExclamationTriangleFill = "bi bi-exclamation-triangle-fill";
        public const string ExclamationCircle = "bi bi-exclamation-circle";
        public const string ExclamationCircleFill = "bi bi-exclamation-circle-fill";
        public const string QuestionCircle = "bi bi-question-circle";
        public const string QuestionCircleFill = "bi bi-question-circle-fill";
        /// <summary>
        /// Calendar and Clock have fill variants here, while the Font Awesome set offers Calendar,
        /// CalendarDays and Clock with no fill choice.
        /// </summary>
        public const string Calendar = "bi bi-calendar";
        public const string CalendarFill = "bi bi-calendar-fill";
        public const string Clock = "bi bi-clock";
        public const string ClockFill = "bi bi-clock-fill";
        public const string Heart = "bi bi-heart";
        public const string HeartFill = "bi bi-heart-fill";
        public const string Star = "bi bi-star";
        public const string StarFill = "bi bi-star-fill";
        /// <summary>
        /// Eye and EyeSlash, like Lock and Unlock below, have no fill variant in this set.
        /// </summary>
        public const string Eye = "bi bi-eye";
        public const string EyeSlash = "bi bi-eye-slash";
        public const string Bell = "bi bi-bell";
        public const string BellFill = "bi bi-bell-fill";
        public const string Lock = "bi bi-lock";
        public const string Unlock = "bi bi-unlock";
        public const string Globe = "bi bi-globe";
        public const string Pin = "bi bi-pin";
        public const string PinFill = "bi bi-pin-fill";
        /// <summary>
        /// GeoAlt and GeoAltFill correspond to the single LocationDot member in the Font Awesome
        /// set.
        /// </summary>
        public const string GeoAlt = "bi bi-geo-alt";
        public const string GeoAltFill = "bi bi-geo-alt-fill";
        public const string Download = "bi bi-download";
        public const string Upload = "bi bi-upload";
        /// <summary>
        /// Link maps to the 45-degree variant.
        /// </summary>
        public const string Link = "bi bi-link-45deg";
        public const string Image = "bi bi-image";
        /// <summary>
        /// Lightning matches Bolt in the other set.
        /// </summary>
        public const string Lightning = "bi bi-lightning";
        public const string LightningFill = "bi bi-lightning-fill";
    }

    /// <summary>Font Awesome CSS classes (Free Solid and Brands).</summary>
    public static class FontAwesome
    {
        /// <summary>
        /// Each value pairs the style class (fa-solid) with the icon class; both are needed for the
        /// glyph to render.
        /// </summary>
        public const string House = "fa-solid fa-house";
        /// <summary>
        /// No member in this set has a Fill suffix, so the outline or fill choice offered by the
        /// Bootstrap set has no counterpart here.
        /// </summary>
        public const string ArrowLeft = "fa-solid fa-arrow-left";
        public const string ArrowRight = "fa-solid fa-arrow-right";
        public const string ArrowUp = "fa-solid fa-arrow-up";
        public const string ArrowDown = "fa-solid fa-arrow-down";
        public const string ChevronLeft = "fa-solid fa-chevron-left";
        public const string ChevronRight = "fa-solid fa-chevron-right";
        public const string ChevronUp = "fa-solid fa-chevron-up";
        public const string ChevronDown = "fa-solid fa-chevron-down";
        /// <summary>
        /// Search maps to the magnifying-glass glyph.
        /// </summary>
        public const string Search = "fa-solid fa-magnifying-glass";
        public const string Plus = "fa-solid fa-plus";
        /// <summary>
        /// Minus is this set's name for what the Bootstrap set calls Dash.
        /// </summary>
        public const string Minus = "fa-solid fa-minus";
        public const string Xmark = "fa-solid fa-xmark";
        public const string CircleXmark = "fa-solid fa-circle-xmark";
        public const string Check = "fa-solid fa-check";
        public const string CircleCheck = "fa-solid fa-circle-check";
        /// <summary>
        /// Pen and Pencil are two separate glyphs, as are Trash and TrashCan, so choose by the
        /// glyph wanted and don't treat them as aliases.
        /// </summary>
        public const string Pen = "fa-solid fa-pen";
        public const string Pencil = "fa-solid fa-pencil";
        public const string Trash = "fa-solid fa-trash";
        public const string TrashCan = "fa-solid fa-trash-can";
        public const string Bars = "fa-solid fa-bars";
        public const string TableCells = "fa-solid fa-table-cells";
        /// <summary>
        /// Filter here points to the filter glyph itself, unlike the Bootstrap Filter, which points
        /// to the funnel.
        /// </summary>
        public const string Filter = "fa-solid fa-filter";
        public const string Sort = "fa-solid fa-sort";
        public const string SortDown = "fa-solid fa-sort-down";
        public const string SortUp = "fa-solid fa-sort-up";
        public const string Ellipsis = "fa-solid fa-ellipsis";
        public const string EllipsisVertical = "fa-solid fa-ellipsis-vertical";
        public const string Gear = "fa-solid fa-gear";
        /// <summary>
        /// Sliders, the two Volume members, UserPlus, CalendarDays and FolderOpen have no
        /// counterpart in the Bootstrap set.
        /// </summary>
        public const string Sliders = "fa-solid fa-sliders";
        public const string Play = "fa-solid fa-play";
        public const string Pause = "fa-solid fa-pause";
        public const string Stop = "fa-solid fa-stop";
        public const string Camera = "fa-solid fa-camera";
        public const string Image = "fa-solid fa-image";
        public const string VolumeHigh = "fa-solid fa-volume-high";
        public const string VolumeXmark = "fa-solid fa-volume-xmark";
        public const string File = "fa-solid fa-file";
        public const string FileLines = "fa-solid fa-file-lines";
        public const string Folder = "fa-solid fa-folder";
        public const string FolderOpen = "fa-solid fa-folder-open";
        public const string Clipboard = "fa-solid fa-clipboard";
        /// <summary>
        /// FloppyDisk is the member for the glyph that the Bootstrap set exposes as Save.
        /// </summary>
        public const string FloppyDisk = "fa-solid fa-floppy-disk";
        public const string Comment = "fa-solid fa-comment";
        public const string Comments = "fa-solid fa-comments";
        public const string Envelope = "fa-solid fa-envelope";
        public const string Phone = "fa-solid fa-phone";
        public const string User = "fa-solid fa-user";
        public const string Users = "fa-solid fa-users";
        public const string UserPlus = "fa-solid fa-user-plus";
        public const string CircleInfo = "fa-solid fa-circle-info";
        public const string TriangleExclamation = "fa-solid fa-triangle-exclamation";
        public const string CircleExclamation = "fa-solid fa-circle-exclamation";
        public const string CircleQuestion = "fa-solid fa-circle-question";
        public const string Calendar = "fa-solid fa-calendar";
        public const string CalendarDays = "fa-solid fa-calendar-days";
        /// <summary>
        /// Clock, Heart, Star and Bell each have one entry here, while the Bootstrap set has both
        /// an outline and a Fill member for each.
        /// </summary>
        public const string Clock = "fa-solid fa-clock";
        public const string Heart = "fa-solid fa-heart";
        public const string Star = "fa-solid fa-star";
        public const string Eye = "fa-solid fa-eye";
        public const string EyeSlash = "fa-solid fa-eye-slash";
        public const string Bell = "fa-solid fa-bell";
        public const string Lock = "fa-solid fa-lock";
        public const string Unlock = "fa-solid fa-unlock";
        public const string Globe = "fa-solid fa-globe";
        public const string LocationDot = "fa-solid fa-location-dot";
        public const string Download = "fa-solid fa-download";
        public const string Upload = "fa-solid fa-upload";
        public const string Link = "fa-solid fa-link";
        public const string Bolt = "fa-solid fa-bolt";
        /// <summary>
        /// Brand logos use the fa-brands style instead of fa-solid.
        /// </summary>
        public const string Github = "fa-brands fa-github";
        /// <summary>
        /// The brand members have no counterpart in the Bootstrap class, so code that switches sets
        /// has no brand fallback there.
        /// </summary>
        public const string Twitter = "fa-brands fa-twitter";
        public const string Facebook = "fa-brands fa-facebook";
        public const string Instagram = "fa-brands fa-instagram";
        public const string Google = "fa-brands fa-google";
        public const string Apple = "fa-brands fa-apple";
        public const string Windows = "fa-brands fa-windows";
        public const string Linux = "fa-brands fa-linux";
    }
}
