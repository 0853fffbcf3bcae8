// The browser clipboard for ClipboardService.razor.cs.
export function isClipboardSupported() {
    return !!(navigator.clipboard && window.isSecureContext);
}

async function permissionState(name) {
    try {
        return (await navigator.permissions.query({ name: name })).state;
    } catch {
        return "unsupported";
    }
}

export function checkClipboardReadPermission() {
    return permissionState("clipboard-read");
}

export function checkClipboardWritePermission() {
    return permissionState("clipboard-write");
}

export async function checkAndRequestClipboardWritePermission() {
    const state = await permissionState("clipboard-write");
    return state === "granted" || state === "prompt" || (state === "unsupported" && isClipboardSupported());
}
