// Scrolling for CollectionSlides.razor.cs: the slide list gives each message the id of its
// encoded key; false tells the component the message is not in the page yet.
export function scrollToMessage(encodedKey) {
    const element = document.getElementById(encodedKey);
    if (!element) {
        return false;
    }
    element.scrollIntoView({ behavior: "smooth", block: "center" });
    return true;
}
