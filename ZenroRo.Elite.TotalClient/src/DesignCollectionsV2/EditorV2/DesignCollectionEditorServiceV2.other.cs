// Cases of DesignCollectionEditorServiceV2.RenameContentAsync for control types of another version
// (ImageControl, MultiMediaControl, CrawlControl), which the design model here does not have. Kept
// out of the build.
                        case ImageControl ic:
                            // The match is exact string equality, so a difference in case or path
                            // form leaves the reference unchanged.
                            if (ic.ImageFilename == targetpath_orginalext)
                            {

                                cntrl = ic with { ImageFilename = targetpath };
                                design.Controls[c] = cntrl;
                                tally++;
                            }
                            break;
                        case MultiMediaControl mmc:
                            if (mmc.MediaFileInfo.FileName == targetpath_orginalext)
                            {

                                cntrl = mmc with { MediaFileInfo = mmc.MediaFileInfo with { FileName = targetpath } };
                                design.Controls[c] = cntrl;
                                tally++;
                            }
                            break;
                        case CrawlControl cc:
                            for (int i = 0; i < cc.CrawlMessages.Count; i++)
                            {
                                string? o = cc.CrawlMessages[i].Media?.Placeholder;
                                if (o is not null && o == targetpath_orginalext)
                                {
                                    // With-expressions on media make a new record, which is then
                                    // assigned back into the message. The control is written back
                                    // to the list even when nothing matched.
                                    cc.CrawlMessages[i].Media = cc.CrawlMessages[i].Media with { Placeholder = targetpath };
                                    tally++;
                                }
                            }
                            design.Controls[c] = cc;
                            break;

        /// <summary>
        /// Return a set of alternatives ~ Content Strings to reference the same media
        /// </summary>
        public async Task<IReadOnlyList<string>> GetListContentAlternativesAsync(IDesignCompositeKey keys, CancellationToken cancellationToken)
        {
            var design = await persistenceService.GetDesignAsync(keys.DesignKey.DesignCollectionUUID, keys.DesignKey.DesignUUID, cancellationToken);
            // Single throws if no content string, or more than one, has an EPath contained in the
            // requested EPath.
            var contentype = design.Controls.GetAllContentStrings().Single(item => keys.DesignKey.EPath.Contains(item.DesignKey.EPath)).Value;
            var elitepath = keys.DesignKey.EPath;
            await WriteStageToAppDataFromPersistenceServiceAsync(cancellationToken);
            string? finalresult = null;

            var provider_back_hack = CreateLocalStorageProvider();
            var org_toc = await DesignHelpers.ReadTOCAsync(provider_back_hack, cancellationToken);
            var testpath = provider_back_hack.GetNormalizedPath(elitepath);

            var tocentry = org_toc
                .Where(x => x.ElitePath == testpath.ElitePath)
                .SingleOrDefault();

            // Throws when the normalized path has no TOC entry, so a path outside the contents
            // table fails early.
            System.ArgumentNullException.ThrowIfNull(tocentry,testpath.ElitePath + " not found in TOC");

            // The TOC hash bytes become uppercase hex without dashes, e.g. bytes 0A 1B become
            // "0A1B"; a null hash gives an empty string.
            var mediahash = BitConverter.ToString(tocentry.Hash ?? []).Replace("-", "");

            string directorypath = Path.Combine(persistenceService.GetCollectionStagingPath(),
                    keys.DesignKey.DesignCollectionUUID, "Attachments",
                    testpath.ProviderPath);
                    
            if (!System.IO.Directory.Exists(directorypath))
            {
                return Array.Empty<string>();
            }
            var hashfilepath = Path.Combine(directorypath, "hash.txt");
            // Only the first line of hash.txt is compared; an empty file yields null, which never
            // equals the hex string.
            var filehash = File.ReadAllLines(hashfilepath).FirstOrDefault();

            // The stored file is only offered when its recorded hash equals the TOC hash for the
            // same path; on mismatch the caller gets an empty list, not the stale file.
            if (filehash != mediahash)
            {
                logger.LogWarning($"{nameof(GetListContentAlternativesAsync)} Hash Mismatch {filehash} != {mediahash}");
                return Array.Empty<string>();
            }

            var extension = contentype.Split("/").LastOrDefault("bin");

            var maybefiles = Directory.GetFiles(directorypath,"*.bin");
            
            finalresult = maybefiles
                .Where(x => contentype.Equals(FilenameEncoder.DecodeFilename(Path.GetFileNameWithoutExtension(x)), 
                        StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault();
                    
            // Always returns exactly one name: the matching .bin file if one decodes to the
            // content type, otherwise a name built from the hash and the last segment of the
            // content type, e.g. "image/png" gives "<hash>.png".
            var counted_files =  new List<string> { finalresult is not null ? Path.GetFileName(finalresult) : $"{mediahash}.{extension}" };
            await logger.LogDebugAsync($"{nameof(GetListContentAlternativesAsync)} counted files {counted_files.Count} for {keys.DesignKey.EPath}");
            return counted_files;
        }
