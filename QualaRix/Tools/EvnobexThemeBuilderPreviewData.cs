/*
 * Holds fixed sample values that the theme preview panels bind to, so every panel shows the same
 * content. All members are static readonly fields set once when the type initializes. Readonly
 * only stops the reference from being replaced: the lists and arrays are still mutable and shared,
 * so any code that adds to or edits them changes what every panel shows from then on. GridItem is
 * a plain row type for the grid sample.
 */
using System;
using System.Collections.Generic;

namespace Evnobex.Components.Tools
{
    /// <summary>
    /// Static sample data shared by the Light and Dark theme panels in EvnobexThemeBuilder.
    /// </summary>
    public static class EvnobexThemeBuilderPreviewData
    {
        // --- Input samples ---
        public static readonly string TextInputValue = "Sample text";
        public static readonly string TextInputPlaceholder = "Enter text...";
        /// <summary>
        /// The embedded \n makes the text area render two lines, which shows how it wraps and
        /// spaces lines.
        /// </summary>
        public static readonly string TextAreaValue = "Multi-line\nsample text";
        public static readonly string TextAreaPlaceholder = "Enter text...";
        public static readonly decimal NumericValue = 42;
        public static readonly List<string> DropdownItems = new() { "Option Alpha", "Option Beta", "Option Gamma", "Option Delta" };
        /// <summary>
        /// Must match one entry of DropdownItems exactly, character for character, or no option
        /// shows as selected; rename both together.
        /// </summary>
        public static readonly string DropdownSelected = "Option Beta";
        public static readonly List<string> MultiSelectItems = new() { "Alpha", "Beta", "Gamma", "Delta", "Epsilon" };
        /// <summary>
        /// Entries must also appear in MultiSelectItems; strings compare by value, so separate
        /// literals still match.
        /// </summary>
        public static readonly List<string> MultiSelectSelected = new() { "Alpha", "Gamma" };

        // --- Selection samples ---
        public static readonly double SliderValue = 65;
        /// <summary>
        /// SliderValue 65 lies within SliderMin 0 and SliderMax 100, so the thumb sits at (65 − 0)
        /// / (100 − 0) = 65% of the track.
        /// </summary>
        public static readonly double SliderMin = 0;
        public static readonly double SliderMax = 100;
        /// <summary>
        /// A non-whole value out of RatingMax 5, so the preview shows a rating that falls between
        /// two steps.
        /// </summary>
        public static readonly double RatingValue = 3.5;
        public static readonly int RatingMax = 5;
        public static readonly double ProgressValue = 72;

        // --- Checkbox / Switch ---
        public static readonly string CheckboxLabel = "Accept terms";
        public static readonly string SwitchLabel = "Dark mode";

        // --- Date samples ---
        public static readonly DateTime SampleDate = new(2026, 3, 15);
        public static readonly TimeSpan SampleTime = new(14, 30, 0);
        /// <summary>
        /// The range start comes before the range end, and SampleDate falls between them.
        /// </summary>
        public static readonly DateTime SampleRangeStart = new(2026, 3, 10);
        public static readonly DateTime SampleRangeEnd = new(2026, 3, 20);

        // --- Display samples ---
        public static readonly string[] TabLabels = new[] { "Overview", "Details", "Settings" };
        public static readonly string UploadLabel = "Drop files here or click to browse";
        /// <summary>
        /// One color string per carousel slide, so the preview has three slides.
        /// </summary>
        public static readonly string[] CarouselSlideColors = new[] { "#6366f1", "#ec4899", "#14b8a6" };

        // --- Email samples ---
        public static readonly string EmailFrom = "user@example.com";
        public static readonly List<string> EmailTo = new() { "recipient@example.com" };
        public static readonly string EmailSubject = "Sample Subject";
        public static readonly string EmailBody = "Hello,\n\nThis is a sample email message.\n\nBest regards";

        // --- Grid rows ---
        public class GridItem
        {
            /// <summary>
            /// Defaults to an empty string rather than null, so bound cells and sorting never get a
            /// null Name or Category.
            /// </summary>
            public string Name { get; set; } = "";
            public string Category { get; set; } = "";
            public decimal Price { get; set; }
            public bool Active { get; set; }
        }

        /// <summary>
        /// Eight rows across three categories, with two marked inactive, so grid sorting, grouping
        /// and boolean columns all have something to show; prices use the m suffix because Price is
        /// decimal.
        /// </summary>
        public static readonly List<GridItem> GridItems = new()
        {
            new GridItem { Name = "Laptop Pro",     Category = "Electronics", Price = 1299.99m, Active = true },
            new GridItem { Name = "C# in Depth",    Category = "Books",       Price = 39.99m,   Active = true },
            new GridItem { Name = "Winter Jacket",  Category = "Clothing",    Price = 89.50m,   Active = false },
            new GridItem { Name = "Wireless Mouse", Category = "Electronics", Price = 29.99m,   Active = true },
            new GridItem { Name = "Design Patterns",Category = "Books",       Price = 44.99m,   Active = true },
            new GridItem { Name = "Running Shoes",  Category = "Clothing",    Price = 119.00m,  Active = true },
            new GridItem { Name = "USB Hub",         Category = "Electronics", Price = 24.99m,  Active = false },
            new GridItem { Name = "Blazor in Action", Category = "Books",    Price = 49.99m,  Active = true },
        };

        // --- Image Library sample items ---
        public static readonly List<ImageLibraryItem> ImageLibraryItems = new()
        {
            new ImageLibraryItem { Name = "Mountain", Url = "https://picsum.photos/seed/tb1/300/200", ThumbnailUrl = "https://picsum.photos/seed/tb1/100/100", Width = 300, Height = 200 },
            new ImageLibraryItem { Name = "Ocean",    Url = "https://picsum.photos/seed/tb2/300/200", ThumbnailUrl = "https://picsum.photos/seed/tb2/100/100", Width = 300, Height = 200 },
            new ImageLibraryItem { Name = "Forest",   Url = "https://picsum.photos/seed/tb3/300/200", ThumbnailUrl = "https://picsum.photos/seed/tb3/100/100", Width = 300, Height = 200 },
            new ImageLibraryItem { Name = "Desert",   Url = "https://picsum.photos/seed/tb4/300/200", ThumbnailUrl = "https://picsum.photos/seed/tb4/100/100", Width = 300, Height = 200 },
            new ImageLibraryItem { Name = "Sunset",   Url = "https://picsum.photos/seed/tb5/300/200", ThumbnailUrl = "https://picsum.photos/seed/tb5/100/100", Width = 300, Height = 200 },
        };
    }
}
