// The module PaintComponent imports: reaches the paint tool in its frame (#myFrame) and hands its
// picture and project back in chunks, each fetched by key.
const chunkSize = 16 * 1024;
const chunks = new Map();
let nextKey = 0;

function paint() {
    return document.getElementById('myFrame').contentWindow.paint;
}

function store(data) {
    const keys = [];
    for (let start = 0; start < data.length; start += chunkSize) {
        const key = String(nextKey++);
        chunks.set(key, data.slice(start, start + chunkSize));
        keys.push(key);
    }
    return keys;
}

export function open_image() {
    paint().openImage();
}

export function update_image() {
    return paint().updateImage();
}

export async function save_image() {
    // Copied into this window's Uint8Array: Blazor hands only those on as byte arrays, and the
    // frame's own is another realm's.
    return store(new Uint8Array(await paint().toPng()));
}

export function save_json() {
    return store(paint().toJson());
}

export function getByteChucks(key) {
    const chunk = chunks.get(key);
    chunks.delete(key);
    return chunk;
}
