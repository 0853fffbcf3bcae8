// Blazor JS initializer of ZenroRo.FluentUI.Common: the <page-script src="..."> element that
// PageScript renders imports that module and calls its onLoad when the element appears, onUpdate
// after each enhanced navigation and onDispose when the element goes away.
const modules = new Map();

export function afterWebStarted(blazor) {
    customElements.define("page-script", class extends HTMLElement {
        static observedAttributes = ["src"];

        async attributeChangedCallback(name, oldValue, newValue) {
            if (name !== "src" || !newValue) return;
            this.src = new URL(newValue, document.baseURI).toString();
            if (!modules.has(this.src)) {
                modules.set(this.src, import(this.src));
                (await modules.get(this.src)).onLoad?.();
            }
        }

        async disconnectedCallback() {
            const module = modules.get(this.src);
            modules.delete(this.src);
            (await module)?.onDispose?.();
        }
    });

    blazor.addEventListener("enhancedload", async () => {
        for (const module of modules.values()) {
            (await module).onUpdate?.();
        }
    });
}
