// The browser's IANA time zone, for InitializeTimeZone.razor.cs.
export function getBrowserTimeZone() {
    return Intl.DateTimeFormat().resolvedOptions().timeZone;
}
