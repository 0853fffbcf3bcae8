// Tells ECMMainLayout.razor.cs whether the page runs on a phone or tablet.
export function isDevice() {
    return /android|iphone|ipad|ipod|mobile/i.test(navigator.userAgent) || window.matchMedia("(max-width: 600px)").matches;
}
