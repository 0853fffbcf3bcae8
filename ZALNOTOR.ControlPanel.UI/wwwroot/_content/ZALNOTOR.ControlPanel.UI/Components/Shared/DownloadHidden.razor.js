// Saves a stream sent by the control panel's DownloadHidden as a file in the browser.
export async function downloadFileFromStream(fileName, contentStreamReference) {
    const blob = new Blob([await contentStreamReference.arrayBuffer()]);
    const url = URL.createObjectURL(blob);
    const anchor = document.createElement("a");
    anchor.href = url;
    anchor.download = fileName ?? "";
    anchor.click();
    anchor.remove();
    URL.revokeObjectURL(url);
}
