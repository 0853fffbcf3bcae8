/*
 * Renames a design's media file in storage and re-points the design at it, and fast-forwards a
 * composite design key by taking the collection hash from the resolved design key. The rename
 * copies the old file's stream to the new path, deletes the old file, and rewrites the TOC without
 * the old entry. Only then does it walk the background and the message and floor controls through
 * RenameMedia, summing the counts it reports. A storage or TOC failure is logged and rethrown
 * before any part of the design is changed.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Linq;
using System;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using System.Runtime;
using System.Text.Json.Serialization.Metadata;
using ZenroRo.Video.Common;
using System.Security.Cryptography;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using System.IO;
using System.Text.Json.Nodes;
using System.Diagnostics.Metrics;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ZenroRo.ElitePI.DesignerV2.Abstractions;
using ZenroRo.ElitePI.DesignerV2;
using Microsoft.Extensions.Caching.Memory;
using System.Net.Http.Json;
using ZenroRo.ElitePI.DesignerV2.Controls;
using System.Collections.Generic;
using Polly.CircuitBreaker;
using ZenroRo.NetworkDiscovery.Abstractions;
using Microsoft.Extensions.Logging;
using my_drawing = ZenroRo.Drawing;
using Polly.Retry;
using System.Net.Sockets;
using Polly;
using System.Net.Http.Headers;
using ZenroRo.Core.Tools.IO;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    internal partial class DesignCollectionEditorServiceV2 : IDesignCollectionEditorServiceV2, ISimpleRefreshEvent, IDisposable
    {

        public async Task<T> FastForwardDesignKeyContentAsync<T>(T keys, CancellationToken cancellationToken) where T : DesignCompositeKeyDTOV2
        {
            // Resolves the inner design key first; only its DesignKey.DesignCollectionHash is used
            // below.
            var oritinalkey = await this.FastForwardDesignKeyContentAsync(keys.DesignKey, cancellationToken);
            var lastkeys = DesignCompositeKeyDTOV2.CreateFrom(keys);
            // A with expression on the base-typed record clones the runtime type, so the cast back
            // to T holds. Only DesignKey.DesignCollectionHash changes, starting from the
            // CreateFrom copy, and a null hash becomes an empty string.
            var retkeys = (T)((DesignCompositeKeyDTOV2)keys with
            {
                DesignKey = lastkeys.DesignKey with
                {
                    DesignCollectionHash = oritinalkey.DesignKey.DesignCollectionHash ?? string.Empty
                }
            });
            return retkeys;
        }

        /// <summary>
        /// Moves a media file to a new path, drops the old entry from the TOC and
        /// points every reference of the design at the renamed media
        /// </summary>
        private async Task<int> RenameDesignMediaAsync(Design design, IFileReadWriteProvider provider, string targetpath_orginalext, string targetpath, CancellationToken cancellationToken)
        {
            // Sums the count part returned by every RenameMedia call for the background and each
            // message.
            var tally = 0;
            try
            {
                // The read stream is disposed at the end of this block, so the source is no longer
                // open when it is deleted below.
                using (var stream = await provider.GetReadOnlyStreamAsync(targetpath_orginalext, cancellationToken))
                {
                    var writepath = provider.GetNormalizedPath(targetpath);
                    await provider.WriteStreamAsync(writepath, stream, cancellationToken);
                }

                var deletepath = provider.GetNormalizedPath(targetpath_orginalext);
                await provider.DeleteItemAsync(deletepath, cancellationToken);

                var org_toc = await DesignHelpers.ReadTOCAsync(provider, cancellationToken);
                // The match is a substring Contains, so every entry whose ElitePath includes the
                // old path text is dropped. Entries with a null ElitePath are kept. No entry is
                // added for the new path here.
                var new_toc = org_toc
                    .Where(x => !(x.ElitePath?.Contains(targetpath_orginalext) ?? false))
                    .ToArray();
                await provider.WriteTOCAsync(new_toc, cancellationToken);
            }
            catch (Exception e)
            {
                // The rethrow keeps the original exception, and the design's media references stay
                // untouched.
                logger.LogError(e, "Failed to rename " + targetpath_orginalext + " to " + targetpath);
                throw;
            }

            // A null background throws here, after the file has already been moved but before any
            // control is updated.
            System.ArgumentNullException.ThrowIfNull(design.Background, "Background");
            var (tempmedia, inccount) = RenameMedia(design.Background, targetpath_orginalext, targetpath);
            tally += inccount;
            design.Background = tempmedia;

            foreach (var control in design.Controls)
            {
                // Only MessageControl and FloorControl are rewritten; any other control is
                // skipped.
                if (control is MessageControl messageControl)
                {
                    // The lambda writes the shared tempmedia and inccount variables. ToList runs
                    // it at once, so tally is complete before the return. A null result keeps the
                    // message as it was.
                    messageControl.ScheduledMessages = messageControl.ScheduledMessages.Select(sm =>
                    {
                        (tempmedia, inccount) = RenameMedia(sm.Media, targetpath_orginalext, targetpath);
                        tally += inccount;
                        return tempmedia != null ? sm with { Media = tempmedia } : sm;
                    }).ToList();

                    messageControl.FloorMessages = messageControl.FloorMessages.Select(sm =>
                    {
                        (tempmedia, inccount) = RenameMedia(sm.Media, targetpath_orginalext, targetpath);
                        tally += inccount;
                        return tempmedia != null ? sm with { Media = tempmedia } : sm;
                    }).ToList();
                }
                else if (control is FloorControl floorControl)
                {
                    floorControl.FloorMessages = floorControl.FloorMessages.Select(sm =>
                    {
                        (tempmedia, inccount) = RenameMedia(sm.Media, targetpath_orginalext, targetpath);
                        tally += inccount;
                        return tempmedia != null ? sm with { Media = tempmedia } : sm;
                    }).ToList();
                }
            }

            return tally;
        }

    }

}
