// Stand-in for MermaidJS.Blazor (not served): passes the id of a clicked diagram node to .NET.
export function listen(element, dotNetReference) {
    element.addEventListener('click', event => {
        const node = event.target.closest('[data-id]');
        if (node && element.contains(node)) {
            dotNetReference.invokeMethodAsync('NodeClickedAsync', node.dataset.id);
        }
    });
}
