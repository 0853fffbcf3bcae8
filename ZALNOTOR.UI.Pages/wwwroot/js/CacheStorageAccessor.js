// The browser's Cache Storage for the ECM's static assets (CacheStorageAccessor.cs).
const cacheName = "ECM";

export async function get(url, method) {
    const cache = await caches.open(cacheName);
    const response = await cache.match(new Request(url, { method: method }));
    return response ? await response.text() : "";
}

export async function put(url, method, body) {
    const cache = await caches.open(cacheName);
    await cache.put(new Request(url, { method: method }), new Response(body));
}
