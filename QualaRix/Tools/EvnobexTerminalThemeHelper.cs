/*
 * Maps each EvnobexTerminalTheme value to the settings an xterm.js terminal and its wrapper
 * element need: a color palette, cursor style, optional font stack, font size, pixel-font flag,
 * CSS class name and a string of inline CSS custom properties. Each method is an independent
 * switch on the enum with no shared state, so callers may use them in any order and combine the
 * results themselves. Every switch ends in a discard arm, so an enum value not listed falls back
 * to a block cursor, a null font family, size 14, no pixel font, the "mate" class, and the
 * fallback palette and CSS variables.
 */
using System.Collections.Generic;

namespace Evnobex.Components.Tools
{
    /// <summary>
    /// Utility for generating xterm.js theme configurations and CSS class names
    /// based on the selected <see cref="EvnobexTerminalTheme"/>.
    /// </summary>
    public static class EvnobexTerminalThemeHelper
    {
        /// <summary>
        /// Returns an xterm.js ITheme object for the given terminal theme.
        /// </summary>
        public static Dictionary<string, string> GetXtermTheme(EvnobexTerminalTheme theme)
        {
            // Keys follow xterm.js ITheme property names, and every arm supplies the same 22: six
            // for background, foreground, cursor and selection, then eight normal and eight bright
            // ANSI colors. Each call builds a new dictionary, so a caller can change the one it
            // gets without affecting later calls. These are index initializers, so a key repeated
            // inside an arm silently overwrites the earlier value instead of throwing. In every
            // arm cursorAccent equals background. Commodore64 puts one color in all sixteen ANSI
            // slots, so colored output shows in a single color under that theme.
            return theme switch
            {
                EvnobexTerminalTheme.Dark => new Dictionary<string, string>
                {
                    ["background"] = "#1e1e2e",
                    ["foreground"] = "#cdd6f4",
                    ["cursor"] = "#f5e0dc",
                    ["cursorAccent"] = "#1e1e2e",
                    ["selectionBackground"] = "rgba(137, 180, 250, 0.3)",
                    ["selectionForeground"] = "#cdd6f4",
                    ["black"] = "#45475a",
                    ["red"] = "#f38ba8",
                    ["green"] = "#a6e3a1",
                    ["yellow"] = "#f9e2af",
                    ["blue"] = "#89b4fa",
                    ["magenta"] = "#f5c2e7",
                    ["cyan"] = "#94e2d5",
                    ["white"] = "#bac2de",
                    ["brightBlack"] = "#585b70",
                    ["brightRed"] = "#f38ba8",
                    ["brightGreen"] = "#a6e3a1",
                    ["brightYellow"] = "#f9e2af",
                    ["brightBlue"] = "#89b4fa",
                    ["brightMagenta"] = "#f5c2e7",
                    ["brightCyan"] = "#94e2d5",
                    ["brightWhite"] = "#a6adc8"
                },
                EvnobexTerminalTheme.Light => new Dictionary<string, string>
                {
                    ["background"] = "#ffffff",
                    ["foreground"] = "#212529",
                    ["cursor"] = "#212529",
                    ["cursorAccent"] = "#ffffff",
                    ["selectionBackground"] = "rgba(37, 99, 235, 0.25)",
                    ["selectionForeground"] = "#212529",
                    ["black"] = "#212529",
                    ["red"] = "#dc3545",
                    ["green"] = "#198754",
                    ["yellow"] = "#fd7e14",
                    ["blue"] = "#2563eb",
                    ["magenta"] = "#6f42c1",
                    ["cyan"] = "#0dcaf0",
                    ["white"] = "#dee2e6",
                    ["brightBlack"] = "#6c757d",
                    ["brightRed"] = "#dc3545",
                    ["brightGreen"] = "#198754",
                    ["brightYellow"] = "#fd7e14",
                    ["brightBlue"] = "#2563eb",
                    ["brightMagenta"] = "#6f42c1",
                    ["brightCyan"] = "#0dcaf0",
                    ["brightWhite"] = "#f8f9fa"
                },
                EvnobexTerminalTheme.AmigaWorkbench13 => new Dictionary<string, string>
                {
                    ["background"] = "#0055aa",
                    ["foreground"] = "#ffffff",
                    ["cursor"] = "#ff8800",
                    ["cursorAccent"] = "#0055aa",
                    ["selectionBackground"] = "rgba(255, 136, 0, 0.3)",
                    ["selectionForeground"] = "#ffffff",
                    ["black"] = "#000000",
                    ["red"] = "#ff8800",
                    ["green"] = "#ffffff",
                    ["yellow"] = "#ff8800",
                    ["blue"] = "#ffffff",
                    ["magenta"] = "#ff8800",
                    ["cyan"] = "#ffffff",
                    ["white"] = "#ffffff",
                    ["brightBlack"] = "#000000",
                    ["brightRed"] = "#ff8800",
                    ["brightGreen"] = "#ffffff",
                    ["brightYellow"] = "#ff8800",
                    ["brightBlue"] = "#ffffff",
                    ["brightMagenta"] = "#ff8800",
                    ["brightCyan"] = "#ffffff",
                    ["brightWhite"] = "#ffffff"
                },
                EvnobexTerminalTheme.AmigaWorkbench31 => new Dictionary<string, string>
                {
                    ["background"] = "#aaaaaa",
                    ["foreground"] = "#000000",
                    ["cursor"] = "#000000",
                    ["cursorAccent"] = "#aaaaaa",
                    ["selectionBackground"] = "rgba(102, 136, 187, 0.35)",
                    ["selectionForeground"] = "#000000",
                    ["black"] = "#000000",
                    ["red"] = "#000000",
                    ["green"] = "#000000",
                    ["yellow"] = "#6688bb",
                    ["blue"] = "#6688bb",
                    ["magenta"] = "#000000",
                    ["cyan"] = "#6688bb",
                    ["white"] = "#ffffff",
                    ["brightBlack"] = "#000000",
                    ["brightRed"] = "#000000",
                    ["brightGreen"] = "#000000",
                    ["brightYellow"] = "#6688bb",
                    ["brightBlue"] = "#6688bb",
                    ["brightMagenta"] = "#000000",
                    ["brightCyan"] = "#6688bb",
                    ["brightWhite"] = "#ffffff"
                },
                EvnobexTerminalTheme.MsDos => new Dictionary<string, string>
                {
                    ["background"] = "#000000",
                    ["foreground"] = "#aaaaaa",
                    ["cursor"] = "#aaaaaa",
                    ["cursorAccent"] = "#000000",
                    ["selectionBackground"] = "rgba(170, 170, 170, 0.3)",
                    ["selectionForeground"] = "#ffffff",
                    ["black"] = "#000000",
                    ["red"] = "#aa0000",
                    ["green"] = "#00aa00",
                    ["yellow"] = "#aa5500",
                    ["blue"] = "#0000aa",
                    ["magenta"] = "#aa00aa",
                    ["cyan"] = "#00aaaa",
                    ["white"] = "#aaaaaa",
                    ["brightBlack"] = "#555555",
                    ["brightRed"] = "#ff5555",
                    ["brightGreen"] = "#55ff55",
                    ["brightYellow"] = "#ffff55",
                    ["brightBlue"] = "#5555ff",
                    ["brightMagenta"] = "#ff55ff",
                    ["brightCyan"] = "#55ffff",
                    ["brightWhite"] = "#ffffff"
                },
                EvnobexTerminalTheme.Commodore64 => new Dictionary<string, string>
                {
                    ["background"] = "#4040e0",
                    ["foreground"] = "#7878ff",
                    ["cursor"] = "#7878ff",
                    ["cursorAccent"] = "#4040e0",
                    ["selectionBackground"] = "rgba(120, 120, 255, 0.35)",
                    ["selectionForeground"] = "#7878ff",
                    ["black"] = "#7878ff",
                    ["red"] = "#7878ff",
                    ["green"] = "#7878ff",
                    ["yellow"] = "#7878ff",
                    ["blue"] = "#7878ff",
                    ["magenta"] = "#7878ff",
                    ["cyan"] = "#7878ff",
                    ["white"] = "#7878ff",
                    ["brightBlack"] = "#7878ff",
                    ["brightRed"] = "#7878ff",
                    ["brightGreen"] = "#7878ff",
                    ["brightYellow"] = "#7878ff",
                    ["brightBlue"] = "#7878ff",
                    ["brightMagenta"] = "#7878ff",
                    ["brightCyan"] = "#7878ff",
                    ["brightWhite"] = "#7878ff"
                },
                EvnobexTerminalTheme.Nord => new Dictionary<string, string>
                {
                    ["background"] = "#2e3440",
                    ["foreground"] = "#d8dee9",
                    ["cursor"] = "#d8dee9",
                    ["cursorAccent"] = "#2e3440",
                    ["selectionBackground"] = "rgba(136, 192, 208, 0.3)",
                    ["selectionForeground"] = "#eceff4",
                    ["black"] = "#3b4252",
                    ["red"] = "#bf616a",
                    ["green"] = "#a3be8c",
                    ["yellow"] = "#ebcb8b",
                    ["blue"] = "#81a1c1",
                    ["magenta"] = "#b48ead",
                    ["cyan"] = "#88c0d0",
                    ["white"] = "#e5e9f0",
                    ["brightBlack"] = "#4c566a",
                    ["brightRed"] = "#bf616a",
                    ["brightGreen"] = "#a3be8c",
                    ["brightYellow"] = "#ebcb8b",
                    ["brightBlue"] = "#81a1c1",
                    ["brightMagenta"] = "#b48ead",
                    ["brightCyan"] = "#8fbcbb",
                    ["brightWhite"] = "#eceff4"
                },
                _ => new Dictionary<string, string>
                {
                    ["background"] = "#2e3436",
                    ["foreground"] = "#d3d7cf",
                    ["cursor"] = "#d3d7cf",
                    ["cursorAccent"] = "#2e3436",
                    ["selectionBackground"] = "rgba(136, 138, 133, 0.35)",
                    ["selectionForeground"] = "#ffffff",
                    ["black"] = "#2e3436",
                    ["red"] = "#cc0000",
                    ["green"] = "#4e9a06",
                    ["yellow"] = "#c4a000",
                    ["blue"] = "#3465a4",
                    ["magenta"] = "#75507b",
                    ["cyan"] = "#06989a",
                    ["white"] = "#d3d7cf",
                    ["brightBlack"] = "#555753",
                    ["brightRed"] = "#ef2929",
                    ["brightGreen"] = "#8ae234",
                    ["brightYellow"] = "#fce94f",
                    ["brightBlue"] = "#729fcf",
                    ["brightMagenta"] = "#ad7fa8",
                    ["brightCyan"] = "#34e2e2",
                    ["brightWhite"] = "#eeeeec"
                }
            };
        }

        /// <summary>
        /// Returns the xterm.js cursor style for the given theme.
        /// </summary>
        public static string GetCursorStyle(EvnobexTerminalTheme theme) => theme switch
        {
            EvnobexTerminalTheme.AmigaWorkbench13 => "underline",
            EvnobexTerminalTheme.AmigaWorkbench31 => "underline",
            EvnobexTerminalTheme.Commodore64 => "block",
            _ => "block"
        };

        /// <summary>
        /// Returns a pixel/retro font family stack for themes that benefit from it. Returns null for default.
        /// </summary>
        public static string? GetFontFamily(EvnobexTerminalTheme theme) => theme switch
        {
            EvnobexTerminalTheme.AmigaWorkbench13 => "\"VT323\", \"Courier New\", monospace",
            EvnobexTerminalTheme.AmigaWorkbench31 => "\"Courier New\", \"Courier\", monospace",
            EvnobexTerminalTheme.MsDos => "\"IBM VGA 8x16\", \"Courier New\", monospace",
            EvnobexTerminalTheme.Commodore64 => "\"Sixtyfour\", \"Courier New\", monospace",
            _ => null
        };

        /// <summary>
        /// Returns the recommended font size for the given theme.
        /// </summary>
        public static int GetFontSize(EvnobexTerminalTheme theme) => theme switch
        {
            EvnobexTerminalTheme.AmigaWorkbench13 => 16,
            EvnobexTerminalTheme.AmigaWorkbench31 => 14,
            EvnobexTerminalTheme.Commodore64 => 16,
            _ => 14
        };

        /// <summary>
        /// Returns whether the given theme uses a pixel font.
        /// </summary>
        public static bool IsPixelFont(EvnobexTerminalTheme theme) => theme switch
        {
            EvnobexTerminalTheme.AmigaWorkbench13 => true,
            EvnobexTerminalTheme.MsDos => true,
            EvnobexTerminalTheme.Commodore64 => true,
            _ => false
        };

        /// <summary>
        /// Returns a CSS class name for labeling purposes. Does NOT include full styling.
        /// </summary>
        public static string GetThemeClass(EvnobexTerminalTheme theme) => theme switch
        {
            EvnobexTerminalTheme.Dark => "evnobex-terminal-theme-dark",
            EvnobexTerminalTheme.Light => "evnobex-terminal-theme-light",
            EvnobexTerminalTheme.AmigaWorkbench13 => "evnobex-terminal-theme-amiga13",
            EvnobexTerminalTheme.AmigaWorkbench31 => "evnobex-terminal-theme-amiga31",
            EvnobexTerminalTheme.MsDos => "evnobex-terminal-theme-msdos",
            EvnobexTerminalTheme.Commodore64 => "evnobex-terminal-theme-c64",
            EvnobexTerminalTheme.Nord => "evnobex-terminal-theme-nord",
            _ => "evnobex-terminal-theme-mate"
        };

        /// <summary>
        /// Returns inline CSS custom properties for the terminal wrapper element.
        /// </summary>
        public static string GetCssVariables(EvnobexTerminalTheme theme)
        {
            // The result is a run of CSS custom property declarations meant for an inline style
            // attribute, not a stylesheet. Every string ends in a semicolon, so further
            // declarations can be appended directly. --evnobex-term-bg matches the "background" that
            // GetXtermTheme returns for the same theme, so the wrapper and the terminal canvas
            // meet without a visible seam. Keep the two in step when editing either palette. The
            // fallback arm here pairs with the fallback palette there in the same way.
            // --evnobex-term-pixel-font:1 is emitted only for AmigaWorkbench13 and Commodore64. The
            // tab and accent variables are all set in every arm, so styles that read them always
            // find a value for every theme. The order of the arms has no effect because each one
            // matches a single enum value.
            return theme switch
            {
                EvnobexTerminalTheme.AmigaWorkbench13 =>
                    "--evnobex-term-bg:#0055aa; --evnobex-term-border:#003d7a; --evnobex-term-tabbar-bg:#003d7a; --evnobex-term-accent:#ff8800; --evnobex-term-tab-text:#aaccff; --evnobex-term-tab-hover-bg:#004488; --evnobex-term-tab-hover-text:#ffffff; --evnobex-term-tab-close-hover:#ff4444; --evnobex-term-tab-new-hover:#ff8800; --evnobex-term-pixel-font:1;",
                EvnobexTerminalTheme.AmigaWorkbench31 =>
                    "--evnobex-term-bg:#aaaaaa; --evnobex-term-border:#888888; --evnobex-term-tabbar-bg:#999999; --evnobex-term-accent:#6688bb; --evnobex-term-tab-text:#333333; --evnobex-term-tab-hover-bg:#bbbbbb; --evnobex-term-tab-hover-text:#000000; --evnobex-term-tab-close-hover:#cc3333; --evnobex-term-tab-new-hover:#6688bb;",
                EvnobexTerminalTheme.MsDos =>
                    "--evnobex-term-bg:#000000; --evnobex-term-border:#333333; --evnobex-term-tabbar-bg:#0000aa; --evnobex-term-accent:#aaaaaa; --evnobex-term-tab-text:#666666; --evnobex-term-tab-hover-bg:#000088; --evnobex-term-tab-hover-text:#aaaaaa; --evnobex-term-tab-close-hover:#ff4444; --evnobex-term-tab-new-hover:#aaaaaa;",
                EvnobexTerminalTheme.Commodore64 =>
                    "--evnobex-term-bg:#4040e0; --evnobex-term-border:#7878ff; --evnobex-term-tabbar-bg:#3030b0; --evnobex-term-accent:#7878ff; --evnobex-term-tab-text:#7878ff; --evnobex-term-tab-hover-bg:#5050c0; --evnobex-term-tab-hover-text:#ffffff; --evnobex-term-tab-close-hover:#ff7777; --evnobex-term-tab-new-hover:#7878ff; --evnobex-term-pixel-font:1;",
                EvnobexTerminalTheme.Dark =>
                    "--evnobex-term-bg:#1e1e2e; --evnobex-term-border:#313244; --evnobex-term-tabbar-bg:#181825; --evnobex-term-accent:#a6e3a1; --evnobex-term-tab-text:#a6adc8; --evnobex-term-tab-hover-bg:#313244; --evnobex-term-tab-hover-text:#cdd6f4; --evnobex-term-tab-close-hover:#f38ba8; --evnobex-term-tab-new-hover:#a6e3a1;",
                EvnobexTerminalTheme.Light =>
                    "--evnobex-term-bg:#ffffff; --evnobex-term-border:#dee2e6; --evnobex-term-tabbar-bg:#f1f3f5; --evnobex-term-accent:#198754; --evnobex-term-tab-text:#6c757d; --evnobex-term-tab-hover-bg:#e9ecef; --evnobex-term-tab-hover-text:#212529; --evnobex-term-tab-close-hover:#dc3545; --evnobex-term-tab-new-hover:#198754;",
                EvnobexTerminalTheme.Nord =>
                    "--evnobex-term-bg:#2e3440; --evnobex-term-border:#3b4252; --evnobex-term-tabbar-bg:#272c36; --evnobex-term-accent:#88c0d0; --evnobex-term-tab-text:#d8dee9; --evnobex-term-tab-hover-bg:#3b4252; --evnobex-term-tab-hover-text:#eceff4; --evnobex-term-tab-close-hover:#bf616a; --evnobex-term-tab-new-hover:#88c0d0;",
                _ =>
                    "--evnobex-term-bg:#2e3436; --evnobex-term-border:#555753; --evnobex-term-tabbar-bg:#1c1f20; --evnobex-term-accent:#8ae234; --evnobex-term-tab-text:#888a85; --evnobex-term-tab-hover-bg:#3c3f41; --evnobex-term-tab-hover-text:#d3d7cf; --evnobex-term-tab-close-hover:#ef2929; --evnobex-term-tab-new-hover:#8ae234;"
            };
        }
    }
}
