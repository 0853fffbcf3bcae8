/*
 * Control record that adds a list of scheduled messages to ControlDTO. CreateFrom turns a plain
 * ControlDTO into this subtype by copying its listed members and starting with an empty message
 * list.
 */
using ZenroRo.Core.Tools.Collections;
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public record MessageControlDTO : ControlDTO, IMessageControlRO
{
    /// <summary>
    /// Set by both constructors, so it is non-null after construction unless a caller assigns null.
    /// </summary>
    private ValueList<ScheduledMessageDTO> _schedMsgList = null!;

    [SetsRequiredMembers]
    protected MessageControlDTO(MessageControlDTO original): base(original) {
        ScheduledMessages = original.ScheduledMessages;
    }
    public MessageControlDTO() {
        ScheduledMessages = [];
    }

    /// <summary>
    /// Tying equality to this type means a MessageControlDTO never equals a plain ControlDTO with
    /// the same base values.
    /// </summary>
    protected override System.Type EqualityContract => typeof(MessageControlDTO);

    public static MessageControlDTO CreateFrom(ControlDTO baseobj) => new MessageControlDTO {
        AdvType = baseobj.AdvType,
        BaseElement = baseobj.BaseElement,
        Bounds = baseobj.Bounds,
        CarNumber = baseobj.CarNumber,
        EMSType = baseobj.EMSType,
        Location = baseobj.Location,
        Locked = baseobj.Locked,
        Name = baseobj.Name,
        SectionName = baseobj.SectionName,
        Type = baseobj.Type,
        Visible = baseobj.Visible,
        ScheduledMessages = []
    };


    /// <summary>
    /// Has a public setter, unlike the init-only members, so the list can be replaced after
    /// construction.
    /// </summary>
    public ValueList<ScheduledMessageDTO> ScheduledMessages { get => _schedMsgList; set => _schedMsgList = value; }
}
