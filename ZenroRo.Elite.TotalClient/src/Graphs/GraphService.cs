/*
 * Builds two kinds of diagram graph from service data: a version tree of design collections and a
 * device topology graph. The collection graph filters the collections, picks root collections,
 * then walks down base-collection links depth first, adding each collection as a node, placing it
 * in one background subgraph and linking parent to child. The device graph turns each device into
 * a record of optional group, bank, controller and channel containers plus a display node. It then
 * nests displays in the innermost container (channel, then bank, then group), adds all nodes and
 * finally adds one edge per device from its controller node. Device status decides arrow tips, CSS
 * classes and stroke styles throughout.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.Graph;
using Microsoft.Extensions.Logging;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using Microsoft.Extensions.DependencyInjection;


namespace ZenroRo.Elite.TotalClient.Graphs;

public class GraphService : IGraphService {
    ILogger<GraphService> Logger { get; }
    readonly IDesignCollectionServiceV2 collectionServiceV2;
    readonly IDeviceServiceV2 deviceService;
    readonly IENETServiceV2 enetService;
    readonly IDeviceGroupServiceV2 groupService;
    readonly IMediaNavigationService mediaNavigationService;

    /// <summary>
    /// Every dependency is resolved once here; GetRequiredService throws if any of the five
    /// services is not registered, so construction fails rather than a later call.
    /// </summary>
    public GraphService(ILogger<GraphService> logger, IServiceProvider serviceProvider) {
        Logger = logger;
        deviceService = serviceProvider.GetRequiredService<IDeviceServiceV2>();
        collectionServiceV2 = serviceProvider.GetRequiredService<IDesignCollectionServiceV2>();
        enetService = serviceProvider.GetRequiredService<IENETServiceV2>();
        groupService = serviceProvider.GetRequiredService<IDeviceGroupServiceV2>();
        mediaNavigationService = serviceProvider.GetRequiredService<IMediaNavigationService>();
    }

    /// <summary>
    /// Default overload: keeps every collection and passes all three containment flags.
    /// </summary>
    public Task<Graph> GetCollectionGraphAsync(CancellationToken clt) => GetCollectionGraphAsync(x => true, GraphContainment.Bank | GraphContainment.Group | GraphContainment.Channel, clt);

    public async Task<Graph> GetCollectionGraphAsync(Func<DesignCollectionDTOV2, bool> filter, GraphContainment graphContainment, CancellationToken clt, string? startingCollectionUUID = null) {
        var data = await collectionServiceV2.GetDesignCollectionsAsync(clt);

        // Filtering happens before root and child lookup, so a collection removed here disappears
        // together with the links to its descendants.
        data = data
            .Where(filter)
            .ToArray();


        DesignCollectionDTOV2[] ancestors = [];
        // With a starting id, the tree is drawn from that collection's root. The starting
        // collection and every ancestor must survive the filter, or First inside FindRoot throws.
        if (!string.IsNullOrEmpty(startingCollectionUUID)) {
            ancestors = ancestors.Append(FindRoot(startingCollectionUUID)).ToArray();
        } else {
            // Without a starting id, only collections whose base id is null count as roots, and
            // each gets its own tree in the same background.
            foreach (var ancestor in data.Where(x => x.DesignCollectionBasedOnCollectionUUID == default)) {
                ancestors = ancestors.Append(ancestor).ToArray();
            }
        }

        var g = new Graph() {
            Direction = FlowchartDirection.LeftRight
        };

        var ContextMutuallyExclusive = new ContextMutuallyExclusive();
        // Reusing the starting id makes the background id repeatable for the same focus; otherwise
        // each call gets a fresh GUID.
        var subGraphUUID = !string.IsNullOrEmpty(startingCollectionUUID) ? startingCollectionUUID : Guid.NewGuid().ToString();
        var background = new CollectionSubGraph(ContextMutuallyExclusive) {
            DiagramUUID = new($"COLLECTIONGRAPH/{subGraphUUID}"),
            ModelUUID = subGraphUUID,
            Label = "Version Tree",
            ArrowTip = new("", ">"),
            Style = "stroke:#F5F5DC,stroke-width:10px"
        };
        g.Upsert(background);

        foreach (var ancestor in ancestors) {
            // Only the node whose id equals the starting id is styled as selected; with no
            // starting id nothing matches.
            var newAncestor = ConvertCollectionDTOV2ToCollectionNode(ancestor, ancestor.DesignCollectionUUID == startingCollectionUUID);
            UpsertNode(g, background, newAncestor);
        }
        return g;

        // Climbs base links recursively until a collection has no base. Example: C based on B
        // based on A gives FindRoot(C) → FindRoot(B) → FindRoot(A), which returns A.
        DesignCollectionDTOV2 FindRoot(string collectionUUID) {
            DesignCollectionDTOV2? root = default;
            var curr = data.First(x => x.DesignCollectionUUID == collectionUUID);

            // The check throws when the collection being visited is based on the starting
            // collection. On the first call that is the start itself, so a collection based on its
            // own id throws here.
            if (curr.DesignCollectionBasedOnCollectionUUID == startingCollectionUUID) {
                throw new InvalidOperationException($"Circular relation found between {collectionUUID} and {startingCollectionUUID}");
            }

            if (!string.IsNullOrEmpty(curr.DesignCollectionBasedOnCollectionUUID)) {
                root = FindRoot(curr.DesignCollectionBasedOnCollectionUUID);
            } else {
                root = curr;
            }
            return root;
        }

        static CollectionNode ConvertCollectionDTOV2ToCollectionNode(DesignCollectionDTOV2 x, bool isSelected = false) {
            // The "Collection/" prefix keeps node ids apart from the background's
            // "COLLECTIONGRAPH/" id.
            var diagramuuid = $"Collection/{x.DesignCollectionUUID}";
            return new CollectionNode() {
                DiagramUUID = new(diagramuuid ?? ""),
                ModelUUID = x.DesignCollectionUUID,
                Label = $"{x.DesignCollectionName}\n{x.DesignCollectionCode}",
                Description = x.DesignCollectionNotes,
                CssClass = isSelected ? "selectedNode" : string.Empty,
                Style = isSelected ? "fill:#98fb98,stroke:#228b22,stroke-width:2px" : string.Empty,
                ArrowTip = new("", ">")
            };
        }

        // Each node is upserted and registered in the background before its children. Each child
        // is fully added, recursively, before the parent-to-child edge, so both ends exist when
        // the edge is upserted. Edge labels use the child's AddedUTC in its default string form.
        void UpsertNode(Graph graph, SubGraph background, CollectionNode collection) {
            graph.Upsert(collection);
            background.Upsert(collection.DiagramUUID);
            foreach (var children in data.Where(x => x.DesignCollectionBasedOnCollectionUUID == collection.ModelUUID)) {
                var child = ConvertCollectionDTOV2ToCollectionNode(children, children.DesignCollectionUUID == startingCollectionUUID);
                UpsertNode(graph, background, child);
                graph.Upsert(new Edge() {
                    LNode = collection.DiagramUUID,
                    RNode = child.DiagramUUID,
                    Label = children.AddedUTC.ToString(),
                    ArrowShape = new ArrowShape("", ">")
                });
            }
        }
    }

    public Task<Graph> GetDeviceGraphAsync(CancellationToken clt) => GetDeviceGraphAsync(_ => true, GraphContainment.Bank | GraphContainment.Group | GraphContainment.Channel, clt);

    /// <summary>
    /// All local functions below share the filtered devices, the group lookup, the containment
    /// flags and one ContextMutuallyExclusive instance passed to every container node.
    /// </summary>
    public async Task<Graph> GetDeviceGraphAsync(Func<DeviceDTOV2, bool> filter, GraphContainment graphContainment, CancellationToken clt) {
        var data = await deviceService.GetDevicesAsync(clt);
        data = data.Where(filter).ToArray();
        var g = new Graph();
        var ContextMutuallyExclusive = new ContextMutuallyExclusive();
        var groupdata = await groupService.GetDeviceGroupsAsync(clt);
        var grouplookup = groupdata.ToLookup(x => x.DeviceGroupUUID);

        CarNode? GetDeviceChannelNode(DeviceDTOV2 x) {
            if (!graphContainment.HasFlag(GraphContainment.Channel)) return default;
            var channel = x.LocalNet.IPAddress.Split('.').Skip(2).FirstOrDefault();
            if (channel == default) return default;
            if (x.LocalNet.IPAddress == x.ENet.IPAddress) return default;
            var diagramuuid = $"ENET{x.ENet.IPAddress}/Car/{channel}";
            return new CarNode(ContextMutuallyExclusive) {
                DiagramUUID = new(diagramuuid),
                ModelUUID = diagramuuid,
                Label = $"Channel {channel}",
                Description = $"Channel {channel} in ENet {x.ENet.IPAddress}",
                ArrowTip = x.DeviceStatus == DeviceStatusV2.Online ? new("", "o") : new("", "x")
            };
        }

        ENetNode? GetDeviceENETNode(DeviceDTOV2 x) {
            var channel = x.LocalNet.IPAddress.Split('.').Skip(2).FirstOrDefault();
            if (channel == default) return default;
            if (x.LocalNet.IPAddress == x.ENet.IPAddress) return default;
            // This blocks on the async lookup, once per device. A missing controller gives no
            // controller node.
            var enet = enetService.GetENETByIPAsync(x.ENet.IPAddress, clt).Result;
            if (enet == null) return default;

            // One id per controller IP, so all devices behind that controller map to the same
            // node.
            var diagramuuid = $"ENET{x.ENet.IPAddress}";
            return new ENetNode() {
                DiagramUUID = new(diagramuuid),
                ModelUUID = enet.ENETUUID,
                Label = $"{enet.ENETName}\n({enet.ENETCode})\n{x.ENet.IPAddress}",
                CssClass = "cssClassENet",
                Style = $"stroke:{enet.ENETColor},stroke-width:5px",
                ArrowTip = x.DeviceStatus == DeviceStatusV2.Online ? new("", "o") : new("", "x"),
            };
        }

        ENetNode? GetDeviceENETMembershipNode(DeviceDTOV2 x) {
            var channel = x.LocalNet.IPAddress.Split('.').Skip(2).FirstOrDefault();
            if (channel == default) return default;
            if (x.LocalNet.IPAddress == x.ENet.IPAddress) return default;
            var enet = enetService.GetENETByIPAsync(x.ENet.IPAddress, clt).Result;
            if (enet == null) return default;

            var diagramuuid = $"ENET{x.ENet.IPAddress}{x.DeviceGroupCode}";
            return new ENetNode() {
                DiagramUUID = new(diagramuuid),
                ModelUUID = enet.ENETUUID,
                Label = $"{enet.ENETName}\n({enet.ENETCode})\n{x.ENet.IPAddress}",
                CssClass = "cssClassENet",
                Style = $"stroke:{enet.ENETColor},stroke-width:5px",
                ArrowTip = x.DeviceStatus == DeviceStatusV2.Online ? new("", "o") : new("", "x"),
            };
        }

        // One bank per controller IP, with the id "Bank/ENET{ip}". It is only produced when the
        // Bank flag is set and the controller lookup finds a record.
        BankSubGraph? GetBankSubGraphFromDeviceDTOV2(DeviceDTOV2 x) {
            if (!graphContainment.HasFlag(GraphContainment.Bank)) return default;
            var channel = x.LocalNet.IPAddress.Split('.').Skip(2).FirstOrDefault();
            if (channel == default) return default;
            if (x.LocalNet.IPAddress == x.ENet.IPAddress) return default;
            var enet = enetService.GetENETByIPAsync(x.ENet.IPAddress, clt).Result;
            if (enet == null) return default;

            var diagramuuid = $"ENET{x.ENet.IPAddress}";
            return new BankSubGraph(ContextMutuallyExclusive) {
                DiagramUUID = new($"Bank/ENET{x.ENet.IPAddress}"),
                ModelUUID = x.ENet.IPAddress,
                Label = $"ENET",
                CssClass = "cssClassENet",
                ArrowTip = x.DeviceStatus == DeviceStatusV2.Online ? new("", "o") : new("", "x"),
                Style = $"stroke:{enet.ENETColor},stroke-width:5px"
            };
        }

        GroupSubGraph? GetDeviceGroupSubGraph(DeviceDTOV2 x) {
            if (!graphContainment.HasFlag(GraphContainment.Group)) return default;
            var devicegroup = grouplookup[x.DeviceGroupUUID].FirstOrDefault() ?? new DeviceGroupDTOV2();

            return new GroupSubGraph(ContextMutuallyExclusive) {
                DiagramUUID = new($"Group/{x.DeviceGroupUUID}"),
                ModelUUID = x.DeviceGroupUUID,
                Label = $"Group {devicegroup.DeviceGroupCode}",
                Description = devicegroup.DeviceGroupName,
                ArrowTip = x.DeviceStatus == DeviceStatusV2.Online ? new("", "o") : new("", "x"),
                Style = $"stroke:{devicegroup.DeviceGroupColor},stroke-width:5px"
            };
        }

        // Only the first screenshot id is used, appended as an image tag on a new label line.
        string GetThumbnailMarkup(DeviceDTOV2 x) {
            if (x.DeviceScreenShotUUIDs.Count > 0) {
                return $"\n<img src='{mediaNavigationService.GetURLScreenshot(x.DeviceScreenShotUUIDs.First())}'/>";
            }
            return "";
        }

        // EdgeLabel carries the controller port for the controller-to-display edge, and Sortstring
        // orders those edges by IP.
        DisplayNode CreateDisplayNode(DeviceDTOV2 x) => new DisplayNode() {
            DiagramUUID = new($"DISPLAY{x.DeviceUUID}"),
            ModelUUID = x.DeviceUUID,
            Label = $"{x.DeviceName}\n{x.LocalNet.IPAddress}{GetThumbnailMarkup(x)}",
            CssClass = StatusToCSSClass(x.DeviceStatus),
            Style = StatusToStyle(x.DeviceStatus),
            Description = x.DeviceNotes,
            EdgeLabel = x.ENet.Port.ToString(),
            ArrowTip = x.DeviceStatus == DeviceStatusV2.Online ? new("", "o") : new("", "x"),
            Sortstring = x.LocalNet.IPAddress
        };

        //element pair with device details
        var flattened = data.OrderBy(x => x.LocalNet.IPAddress).Select(x => new {
            GroupNode = GetDeviceGroupSubGraph(x),
            BankNode = GetBankSubGraphFromDeviceDTOV2(x),
            ENetNode = graphContainment.HasFlag(GraphContainment.Group) ? GetDeviceENETMembershipNode(x) : GetDeviceENETNode(x),
            CarNode = GetDeviceChannelNode(x),
            DisplayNode = CreateDisplayNode(x)
        }).ToList();


        var cars = flattened
            .Where(x => x.CarNode != null)
            .Where(x => !string.IsNullOrWhiteSpace(x.CarNode!.ModelUUID))
            .GroupBy(x => x.CarNode!.DiagramUUID)
            .Select(x => new {
                x.First().CarNode,
                Contents = x
            }).ToList();

        foreach(var i in cars) {
            foreach(var item in i.Contents) {
                i.CarNode!.Upsert(item.DisplayNode.DiagramUUID);
            }
        }

        // Left unmaterialized. Each later enumeration regroups, but the BankNode objects come from
        // the flattened records, so members added below remain visible in the later Contains
        // checks.
        var banks = flattened.Where(x => x.BankNode != default)
            .GroupBy(x => x.BankNode!.DiagramUUID)
            .Select(x => new {
                BankNode = x.First().BankNode,
                Contents = x
            });


        foreach (var bank in banks) {
            //add for loose displays
            foreach (var item in bank.Contents.Where(x => x.CarNode == null)) {
                bank.BankNode!.Upsert(item.DisplayNode.DiagramUUID);
            }

            //add for cars
            MoreLinq.MoreEnumerable.ForEach(bank.Contents.Where(x => x.CarNode != null).DistinctBy(x => x.CarNode!.DiagramUUID).Select(x => x.CarNode), x => bank.BankNode!.Upsert(x!.DiagramUUID));
            MoreLinq.MoreEnumerable.ForEach(bank.Contents.Where(x => x.ENetNode != null).DistinctBy(x => x.ENetNode!.DiagramUUID).Select(x => x.ENetNode), x => bank.BankNode!.Upsert(x!.DiagramUUID));
        }

        // Records are grouped only if the group id is not blank.
        var groups = flattened
            .Where(x => x.GroupNode != default)
            .Where(x => !string.IsNullOrWhiteSpace(x.GroupNode!.ModelUUID))
            .GroupBy(x => x.GroupNode!.DiagramUUID)
            .Select(x => {
                return new {
                    GroupNode = x.First().GroupNode,
                    Contents = x
                };
            })
            .ToList();

        //find enets that only used by one group and are not placed in a bank
        var enet_one_group = flattened.Where(x => x.ENetNode != default && x.GroupNode != default).Select(x => new { enetuuid = x.ENetNode!.DiagramUUID, groupuuid = x.GroupNode!.DiagramUUID }).GroupBy(x => x.enetuuid).Where(x => x.GroupBy(x => x.groupuuid).Count() == 1).Select(x => x.Key).Where(x => !banks.Any(y => y.BankNode!.Contains(x))).ToHashSet();

        //find banks that only used by one group
        var bank_one_group = flattened.Where(x => x.GroupNode != default && x.BankNode != default).Select(x => new { bankuuid = x.BankNode!.DiagramUUID, groupuuid = x.GroupNode!.DiagramUUID }).GroupBy(x => x.bankuuid).Where(x => x.GroupBy(x => x.groupuuid).Count() == 1).Select(x => x.Key).ToHashSet();

        // A controller node moves into a group only if exactly one group uses it and no bank
        // contains it. A bank moves into a group only if exactly one group uses it. Example: a
        // controller shared by groups A and B stays at top level.
        foreach (var grp in groups) {
            foreach (var item in grp.Contents) {
                // A display already held by a bank or a channel is skipped, so each display sits
                // only in its innermost container. The channel check matters when the Bank flag is
                // off.
                if (banks.Any(x => x.BankNode!.Contains(item.DisplayNode.DiagramUUID))) continue;

                if (cars.Any(x => x.CarNode!.Contains(item.DisplayNode.DiagramUUID))) continue;

                grp.GroupNode!.Upsert(item.DisplayNode.DiagramUUID);
            }

            MoreLinq.MoreEnumerable.ForEach(
                grp.Contents
                    .Select(x => x.ENetNode)
                    .Where(x => x != null)
                    .DistinctBy(x => x!.DiagramUUID)
                    .Where(x => enet_one_group.Contains(x!.DiagramUUID)),
                x => grp.GroupNode!.Upsert(x!.DiagramUUID)
                );

            MoreLinq.MoreEnumerable.ForEach(
                grp.Contents
                    .Select(x => x.BankNode)
                    .Where(x => x != null)
                    .DistinctBy(x => x!.DiagramUUID)
                    .Where(x => bank_one_group.Contains(x!.DiagramUUID)),
                x => grp.GroupNode!.Upsert(x!.DiagramUUID)
                );
        }

        // Controller nodes are grouped by diagram id, keeping the first instance for each id.
        var enets = flattened
            .Where(x => x.ENetNode != null)
            .Where(x => !string.IsNullOrWhiteSpace(x.ENetNode!.ModelUUID))
            .GroupBy(x => x.ENetNode!.DiagramUUID)
            .Select(x => new {
                ENetNode = x.First().ENetNode,
                Contents = x
            }).ToList();

        // All nodes are upserted before any edge, in this order: displays, controllers, groups,
        // banks, channels.
        flattened.ForEach(x => g.Upsert(x.DisplayNode));
        enets.ForEach(x => g.Upsert(x.ENetNode!));
        groups.ForEach(x => g.Upsert(x.GroupNode!));
        MoreLinq.MoreEnumerable.ForEach(banks, x => g.Upsert(x.BankNode!));
        cars.ForEach(x => g.Upsert(x.CarNode!));

        // Edges are sorted by channel id, then by IP string. A device with both a channel and a
        // controller gets a controller-to-channel edge labelled like "Channel 7". Several devices
        // on one channel therefore pass identical edges to Upsert. A device with no controller
        // node gets no edge.
        foreach (var item in flattened.OrderBy(x => x.CarNode?.ModelUUID).ThenBy(x => x.DisplayNode?.Sortstring)) {
            if (item.CarNode != null && item.ENetNode != null) {
                try {
                    var edgeBody = new Edge() {
                        LNode = item.ENetNode.DiagramUUID,
                        RNode = item.CarNode.DiagramUUID,
                        Label = item.CarNode.Label,
                        ArrowShape = item.CarNode.ArrowTip
                    };
                    g.Upsert(edgeBody);
                } catch (Exception ex) {
                    // The message embeds the anonymous record's ToString, which lists its
                    // properties, along with both end ids.
                    throw new Exception($"Failed to add {item} edge {item.CarNode?.DiagramUUID} to {item.ENetNode?.DiagramUUID}", ex);
                }
            } else if (item.DisplayNode != null && item.ENetNode != null) {
                try {
                    var edgeBody = new Edge() {
                        LNode = item.ENetNode.DiagramUUID,
                        RNode = item.DisplayNode.DiagramUUID,
                        Label = item.DisplayNode.EdgeLabel,
                        ArrowShape = item.DisplayNode.ArrowTip
                    };
                    g.Upsert(edgeBody);
                } catch (Exception ex) {
                    throw new Exception($"Failed to add {item} edge {item.DisplayNode?.DiagramUUID} to {item.ENetNode?.DiagramUUID}", ex);
                }
            }
        }
        return g;
    }

    /// <summary>
    /// The last space-separated word must parse as an integer. Example: "Channel 7" with layers 3
    /// gives 7 % 3 = 1, so the result is "---".
    /// </summary>
    string GetLineLengthFromChannelLabel(string label, int layers) {
        var port = Convert.ToInt32(label.Split(' ').Last());
        var leftMost = "--";
        var lineLength = new string('-', port % layers);
        return leftMost + lineLength;
    }

    /// <summary>
    /// Odd ports round down to even before the offset. Example: "5125" becomes 5124, minus 5119 is
    /// 5, and 5 % 3 = 2, giving "----". Values that end below zero give a negative count, and the
    /// string constructor throws.
    /// </summary>
    string GetLineLengthFromPortLabel(string portLabel, int layers) {
        var port = Convert.ToInt32(portLabel);
        if (port % 2 == 1) port--;

        port -= 5119;

        var leftMost = "--";
        var lineLength = new string('-', port % layers);
        return leftMost + lineLength;
    }

    /// <summary>
    /// Any status other than Online or Maintenance, offline included, gets the dashed red stroke.
    /// </summary>
    string StatusToStyle(DeviceStatusV2 status) {
        return status switch {
            DeviceStatusV2.Online => "stroke:#6f6, stroke-width:2px",
            DeviceStatusV2.Maintenance => "stroke:#E9835E, stroke-width:2px",
            _ => "stroke:#f66, stroke-width:2px, stroke-dasharray: 5 5",
        };
    }

    string StatusToCSSClass(DeviceStatusV2 status) {
        return (status) switch {
            DeviceStatusV2.Online => "cssClassDisplayOnline",
            DeviceStatusV2.Maintenance => "cssClassDisplayMaint",
            _ => "cssClassDisplayOffline",
        };
    }

    /// <summary>
    /// Pairs a collection with init-only children and a settable parent.
    /// </summary>
    private record CollectionDTOV2Model(DesignCollectionDTOV2 DesignCollectinoDTOV2) {
        public DesignCollectionDTOV2[]? Children { get; init; }
        public DesignCollectionDTOV2? Parent { get; set; }
    }
}
