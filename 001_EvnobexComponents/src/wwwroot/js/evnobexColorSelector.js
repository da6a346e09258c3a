// Colour selector: picks a colour from anywhere on the screen with the browser's EyeDropper.

/** The picked colour as "#rrggbb", or null when the browser has no EyeDropper or the user cancels. */
export async function pickScreenColor() {
    if (!window.EyeDropper) return null;
    try {
        return (await new EyeDropper().open()).sRGBHex;
    } catch {
        return null;
    }
}
