/*
 * Runs slot and design commands for a remote display device over an SSH client context. Paths come
 * from the remote path provider and files from the remote file manager. The active slot and design
 * are read from the `[Startup]` section of the device's ini file. That result drives both
 * draft-slot selection and the active flag on each design listed from the two draft slots. Erasing
 * a slot and activating a design are handed to `Context.CommandSet1`, and `Dispose` only sets a
 * flag.
 */
using ZenroRo.Network.SSHHelper;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.ElitePI.DesignerV2;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Linq;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.Elite.TotalClient.StorageProviders;
using System.Reflection.Metadata;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Core.Tools.Platforms;
using ZenroRo.Elite.TotalClient;
using System.Diagnostics.Metrics;
using ZenroRo.Core.Tools;
using ZenroRo.Network;

namespace ZenroRo.Elite.TotalClient
{
    internal class _CommandSet2 : ICommandSet2Dispose
    {
        /// <summary>
        /// Drafts alternate between these two slot folders; `GetDraftSlotAsync` and
        /// `GetAllSlotsAndDesignNamesAsync` only look at these two.
        /// </summary>
        private const string DRAFT_SLOT_1 = "current1";
        private const string DRAFT_SLOT_2 = "current2";
        private ISSHClientContext sshclient;
        private bool disposedValue;
        private Context Context;
        private ILoggerFactory loggerFactory;
        /// <summary>
        /// The constructor is private, so this is the only way to build an instance, and it rejects
        /// a null client, context or logger factory with `ArgumentNullException`.
        /// </summary>
        internal static ICommandSet2Dispose Create(ISSHClientContext sshclient, Context context, ILoggerFactory loggerFactory)
        {
            if (sshclient == null)
            {
                throw new ArgumentNullException(nameof(sshclient));
            }
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }
            var si = new _CommandSet2(sshclient, context, loggerFactory);
            return si;
        }

        private _CommandSet2(ISSHClientContext sshclient, Context context, ILoggerFactory loggerFactory)
        {
            this.sshclient = sshclient;
            this.loggerFactory = loggerFactory;
            this.Context = context;
        }
        /// <summary>
        /// Nothing is released here: the SSH client and logger factory held by this instance are
        /// not disposed, and repeat calls do nothing once `disposedValue` is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #region Plink and SSH agent
        public async Task EraseSlotContentsAsync(Slot slot, CancellationToken cancellationToken)
        {
            // The slot name is turned into a Windows path by the remote path provider before
            // `CommandSet1` deletes that folder's contents.
            var pathProvider = await sshclient.GetEliteRemotePathProviderAsync(cancellationToken);
            var path = await pathProvider.ConvertToWindowsPathAsync(slot.SlotName);

            await Context.CommandSet1.DeleteFolderContentsAsync(path, cancellationToken);
        }

        public async Task<IFileWriteProvider> GetFileWriteProviderAsync(Slot slot, CancellationToken cancellationToken)
        {
            // Wraps the slot in a `SlotDesign` with no design name or paths and the active flag
            // false, and returns the read-write provider as the write provider.
            return await GetFileReadWriteProviderAsync(new SlotDesign(slot, null, null, null, false), cancellationToken);
        }
        public Task<IFileReadWriteProvider> GetFileReadWriteProviderAsync(SlotDesign slotDesign, CancellationToken cancellationToken)
        {
            // Builds a new `RemoteStorageProvider` on every call and returns it as an already
            // completed task.
            var provider = new RemoteStorageProvider(sshclient, slotDesign, loggerFactory);
            return Task.FromResult<IFileReadWriteProvider>(provider);
        }

        public async Task SetActivativeDesignSlotAsync(SlotDesign slotDesign, CancellationToken cancellationToken)
        {
            sshclient.GetEliteRemotePathProviderAsync(cancellationToken).Wait();

            // Restarts the display software with the design's absolute Windows path quoted after
            // `-f`; for example, `C:\w\current1\a.clt` gives `-s -f"C:\w\current1\a.clt"`.
            await Context.CommandSet1.RestartDisplaySoftwareAsync($@"-s -f""{slotDesign.WindowsPathAbsolute}""", cancellationToken);
        }

        public async Task<SlotDesign> GetActiveSlotAndDesignNameAsync(CancellationToken cancellationToken)
        {
            var filemanager = await sshclient.GetFileManagerAsync(CancellationToken.None);

            var pp = await sshclient.GetEliteRemotePathProviderAsync(cancellationToken);
            var inifilename = await pp.GetIniFileNameAsync();

            using (var str = await filemanager.ReadFileAsync(inifilename, cancellationToken))
            {
                var parser = new IniFileParser(str);

                var sections = await parser.ReadSectionsAsync();
                // The section name match is exact and case-sensitive, so a section spelled
                // `[startup]` counts as missing and throws.
                var startup = sections.Find(x => x.SectionName == "Startup");
                if (startup == null)
                {
                    throw new InvalidOperationException($"elitepi.ini missing [Startup] section");
                }

                var filepath = startup.GetValueAsRawStringSingle("ParamConfigFileName");

                // The slot name is taken from the folder holding the configured file and the
                // design name from its file name without extension; `current1\a.clt` gives slot
                // `current1` and design `a`.
                var slotname = PlatformSanitizer.GetFileName(PlatformSanitizer.GetDirectoryName(filepath));
                if (slotname == null)
                {
                    throw new InvalidOperationException($"elitepi.ini missing ParamConfigFileName with slotname");

                }

                var designname = PlatformSanitizer.GetFileNameWithoutExtension(filepath);
                if (designname == null)
                {
                    throw new InvalidOperationException($"elitepi.ini missing ParamConfigFileName with designname");
                }
   
                var workingdir = await pp.GetWorkingDirectoryAsync();

                // The returned design is always marked active, and its relative path is measured
                // from the remote working directory.
                return new SlotDesign(new Slot(slotname), designname, filepath, PlatformSanitizer.GetRelativePath(workingdir, filepath), true);
            }
        }

        public async Task<IReadOnlyList<RemoteDirectoryTuple>> GetSlotDirectoryListingAsync(Slot slot, SearchOption searchOption, CancellationToken cancellationToken)
        {
            var filemanager = await sshclient.GetFileManagerAsync(CancellationToken.None);
            // Lists the slot folder under the remote root; slot `current1` is listed as
            // `/current1/`.
            var tuples = await filemanager.ListDirectoryAsync($@"/{slot.SlotName}/", searchOption, cancellationToken);

            return tuples;
        }

        public async Task<IReadOnlyList<RemoteDirectoryTuple>> GetDirectoryListingAsync(SearchOption searchOption, CancellationToken cancellationToken)
        {
            var filemanager = await sshclient.GetFileManagerAsync(CancellationToken.None);
            var tuples = await filemanager.ListDirectoryAsync($@"/", searchOption, cancellationToken);

            return tuples;
        }

        public async Task<Slot> GetDraftSlotAsync(CancellationToken cancellationToken)
        {
            var activeslot = await GetActiveSlotAndDesignNameAsync(cancellationToken);

            // Returns the other draft slot: an active `current1` (case-insensitive) gives
            // `current2`. Any other active slot, including `current2` or a non-draft slot, gives
            // `current1`.
            if (activeslot.Slot.SlotName.Equals(DRAFT_SLOT_1, StringComparison.OrdinalIgnoreCase))
            {
                return new Slot(DRAFT_SLOT_2);
            }
            return new Slot(DRAFT_SLOT_1);
        }

        public async Task<IReadOnlyList<SlotDesign>> GetAllSlotsAndDesignNamesAsync(CancellationToken cancellationToken)
        {
            var slotD1 = new Slot(DRAFT_SLOT_1);
            var slotD2 = new Slot(DRAFT_SLOT_2);

            // Each listing entry is paired with its slot so the slot is still known after the two
            // lists are concatenated; only the top level of each slot is read.
            IEnumerable<(Slot Slot, RemoteDirectoryTuple RemoteDirectoryTuple)> item1 = (await GetSlotDirectoryListingAsync(slotD1, SearchOption.TopDirectoryOnly, cancellationToken)).Select(x => (slotD1, x));
            IEnumerable<(Slot Slot, RemoteDirectoryTuple RemoteDirectoryTuple)> item2 = (await GetSlotDirectoryListingAsync(slotD2, SearchOption.TopDirectoryOnly, cancellationToken)).Select(x => (slotD2, x));

            var activeone = await GetActiveSlotAndDesignNameAsync(cancellationToken);

            (Slot Slot, RemoteDirectoryTuple RemoteDirectoryTuple)[] what = item1.Concat(item2).Where(x => x.RemoteDirectoryTuple.WindowsPathRelative.EndsWith(".clt", StringComparison.OrdinalIgnoreCase)).ToArray();

            var slots = what.Select(x =>
            {
                // Throws only when at least one `.clt` entry exists and the active design has no
                // absolute path; with no entries the lambda never runs.
                ArgumentNullException.ThrowIfNull(activeone.WindowsPathAbsolute);
                // The display path is the slot name, a backslash and the relative path
                // (`current2\b.clt`). A design is flagged active when its absolute path matches
                // the active one, ignoring case.
                return new SlotDesign(x.Slot, PlatformSanitizer.GetFileNameWithoutExtension(x.RemoteDirectoryTuple.WindowsPathAbsolute), x.RemoteDirectoryTuple.WindowsPathAbsolute, x.Slot.SlotName + "\\" + x.RemoteDirectoryTuple.WindowsPathRelative, activeone.WindowsPathAbsolute.Equals(x.RemoteDirectoryTuple.WindowsPathAbsolute, StringComparison.OrdinalIgnoreCase));
            }).ToList();
            return slots ?? new List<SlotDesign>();
        }

        #endregion

    }
}
