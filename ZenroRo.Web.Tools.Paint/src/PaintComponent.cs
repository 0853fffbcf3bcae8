/*
 * Hosts a paint editor page in an iframe and talks to it through a JavaScript module that is
 * imported after the first render. Until that import finishes, the module field is null and every
 * action method returns without doing anything. Each save asks the module for a list of keys and
 * fetches one chunk per key. It joins the chunks in key order into one byte array, stores that in
 * Data and passes it to the matching callback. Rendering builds only the iframe, whose address
 * carries the optional image URL.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZenroRo.Web.Tools.Paint
{
    public class PaintComponent : ComponentBase, IAsyncDisposable
    {

        /// <summary>
        /// Set once, on the first render; each JS call checks it first, so calls made before the
        /// import completes are skipped.
        /// </summary>
        private IJSObjectReference module;

        private readonly DotNetObjectReference<PaintComponent> objRef;

        private readonly Microsoft.JSInterop.Implementation.JSObjectReference _jsInvoker;

        [Inject]
        private IJSRuntime JS { get; set; }

        [Parameter]
        public string? imageURL { get; set; }

        [Parameter]
        public EventCallback<byte[]> OnSaveImage { get; set; }
        [Parameter]
        public EventCallback<byte[]> OnSaveJSON { get; set; }
        /// <summary>
        /// Holds the bytes of the latest save of either kind; it starts empty and each save
        /// replaces it rather than appending to it.
        /// </summary>
        public byte[] Data { get; set; } = new byte[]{};
        private string paintToolURL()
        {
            if (this.imageURL != null)
            {
                // The whole address is escaped, so a data or query URL reaches the editor's image
                // parameter unchanged.
                return "/_content/ZenroRo.Web.Tools.Paint/paint.html?image=" + Uri.EscapeDataString(this.imageURL);
            }
            return "/_content/ZenroRo.Web.Tools.Paint/paint.html";
        }
        async private Task OpenImage()
        {
            if (this.module != null)
            {
                await this.module.InvokeVoidAsync("open_image");
            }
        }
        async private Task UpdateImage()
        {
            if (this.module != null)
            {
                await this.module.InvokeVoidAsync("update_image");
            }

        }
        async private Task SaveFlattenedImage()
        {
            if (this.module != null)
            {
               
               // The module returns the keys under which the image was split; if there are no
               // keys, Data becomes an empty array and OnSaveImage still fires.
               string[] keys = await this.module.InvokeAsync<string[]>("save_image");
               using (MemoryStream tempms = new MemoryStream()) {
                    foreach (var k in keys)
                   {
                        // A failed chunk is logged and the error is passed on, so incomplete
                        // bytes are never handed on.
                        try {
                            byte[] finalFileChunk = await this.module.InvokeAsync<byte[]>("getByteChucks", k);
                            tempms.Write(finalFileChunk, 0, finalFileChunk.Length);
                        }
                        catch (Exception ex) {
                            Console.WriteLine(ex.Message);
                            throw;
                        }
                   }

                    Data = tempms.ToArray();
                    await OnSaveImage.InvokeAsync(Data);
               }

               StateHasChanged();
            }


        }
        async private Task SaveAsEditableImage()
        {
            if (this.module != null)
            {
                string[] keys = await this.module.InvokeAsync<string[]>("save_json");
               using (MemoryStream tempms = new MemoryStream()) {
                    foreach (var k in keys)
                   {
                        try {
                            // Chunks of the editable form come back as text and are UTF-8 encoded
                            // one at a time before being appended, so Data holds the UTF-8 bytes
                            // of the joined text.
                            string finalFileChunk = await this.module.InvokeAsync<string>("getByteChucks", k);
                            byte[] final = System.Text.Encoding.UTF8.GetBytes(finalFileChunk);
                            tempms.Write(final, 0, final.Length);
                        }
                        catch (Exception ex) {
                            Console.WriteLine(ex.Message);
                            throw;
                        }
                   }

                    Data = tempms.ToArray();
                    await OnSaveJSON.InvokeAsync(Data);
               }

               StateHasChanged();
            }

        }
        /// <summary>
        /// Saves both forms in sequence, so Data ends up holding the editable bytes; if the first
        /// save throws, the second never runs.
        /// </summary>
        public async Task SaveEdited()
        {
            await SaveFlattenedImage();
            await SaveAsEditableImage();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // For this type the path resolves to
                // ./_content/ZenroRo.Web.Tools.Paint/PaintComponent.razor.js; because of
                // GetType(), a subclass would look for a script named after itself in its own
                // namespace.
                var path = $"./_content/{this.GetType().Namespace ?? nameof(PaintComponent)}/{this.GetType().Name}.razor.js";
                var _module = await JS.InvokeAsync<IJSObjectReference>("import", path);
                this.module = _module;
            }


        }
        /// <summary>
        /// Only a module that was actually imported is released.
        /// </summary>
        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            if (this.module != null)
            {
                await module.DisposeAsync();
            }
        }
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sequence numbers 0 to 4 stay fixed so the renderer can match this element between
            // renders, while src is rebuilt from imageURL on each render.
            __builder.OpenElement(0, "iframe");
            __builder.AddAttribute(1, "id", "myFrame");
            __builder.AddAttribute(2, "style", "width:90%;height:90vh;border:0;");
            __builder.AddAttribute(3, "src", this.paintToolURL());
            __builder.AddAttribute(4, "allow", "camera");
            __builder.CloseElement();
        }

    }
}
