// Browser side of EvnobexColorSelector: the EyeDropper API, where the browser has it.
export function isEyeDropperSupported() {
    return "EyeDropper" in window;
}

// Returns the picked colour as #rrggbb, or null when the user cancels.
export async function pickColor() {
    try {
        const result = await new window.EyeDropper().open();
        return result.sRGBHex;
    } catch {
        return null;
    }
}
