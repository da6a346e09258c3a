// Image library: fetches an image's bytes (same origin or CORS-enabled URLs) and saves files in the browser.

export async function fetchImageAsBytes(url) {
    const response = await fetch(url);
    if (!response.ok) throw new Error(`Fetching ${url} failed: ${response.status}`);
    return new Uint8Array(await response.arrayBuffer());
}

export function downloadBlob(bytes, fileName, mime) {
    const url = URL.createObjectURL(new Blob([bytes], { type: mime || 'application/octet-stream' }));
    const a = document.createElement('a');
    a.href = url;
    a.download = fileName;
    document.body.appendChild(a);
    a.click();
    a.remove();
    setTimeout(() => URL.revokeObjectURL(url), 10000);
}
