/*
 * A display element that carries a list of SchedulePeriod windows on top of the base element's
 * type, effects, font and media. AsDTO extends the base DTO with each period converted by
 * SchedulePeriod.AsDTO. The hand-written record members add Periods to printing, hashing and
 * equality after the base members.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZenroRo.ElitePI.DesignerV2
{
      public record ScheduledMessage : DisplayElement
      {
            public ScheduledMessage(DisplayElementTypes DisplayElementType, FontEffects Effects, Font Font, Media? Media) : base(DisplayElementType, Effects, Font, Media)
            {
            }




            /// <summary>
            /// Starts out from an empty List of periods.
            /// </summary>
            ValueListDV2<SchedulePeriod> _periods = new List<SchedulePeriod>();
            public ValueListDV2<SchedulePeriod> Periods { get => _periods; set => _periods = value; }
            /// <summary>
            /// Hides the base AsDTO, so a call made through a DisplayElement reference reaches the
            /// base version and leaves out the periods.
            /// </summary>
            public new Abstractions.DesignElements.ScheduledMessageDTO AsDTO() => Abstractions.DesignElements.ScheduledMessageDTO.CreateFrom(base.AsDTO()) with { Periods = Periods.Select(x => x.AsDTO()).ToArray() };




            /// <summary>
            /// Produces "ScheduledMessage { members }" and adds the space before the closing brace
            /// only when PrintMembers reports that it wrote something.
            /// </summary>
            public override string ToString()
            {
                  StringBuilder stringBuilder = new StringBuilder();
                  stringBuilder.Append("ScheduledMessage");
                  stringBuilder.Append(" { ");
                  if (PrintMembers(stringBuilder))
                  {
                        stringBuilder.Append(' ');
                  }
                  stringBuilder.Append('}');
                  return stringBuilder.ToString();
            }

            /// <summary>
            /// Adds a comma separator only if the base wrote members, then appends Periods in its
            /// own string form.
            /// </summary>
            protected override bool PrintMembers(StringBuilder builder)
            {
                  if (base.PrintMembers(builder))
                        builder.Append(", ");

                  builder.Append("Periods = ");
                  builder.Append(Periods);
                  return true;
            }

            public override int GetHashCode()
            {
                  // Extends the base hash with the period list, using the same multiplier as
                  // SchedulePeriod.
                  return (base.GetHashCode() * -1521134295) + EqualityComparer<ValueListDV2<SchedulePeriod>>.Default.GetHashCode(_periods);
            }

            public virtual bool Equals(ScheduledMessage? other)
            {
                  if ((object)this == other)
                        return true;
                  // Two messages are equal only when the base members and the period lists both
                  // match.
                  return base.Equals(other) && EqualityComparer<ValueListDV2<SchedulePeriod>>.Default.Equals(_periods, other._periods);
            }
            /// <summary>
            /// With expressions call this constructor; the base copy constructor copies the
            /// inherited members, then the periods field is assigned from the original.
            /// </summary>
            protected ScheduledMessage(ScheduledMessage original) : base(original)
            {
                  _periods = original._periods;
            }
            /// <summary>
            /// Gives back only the four constructor parameters; Periods is not part of the
            /// deconstruction.
            /// </summary>
            public void Deconstruct(out DisplayElementTypes DisplayElementType, out FontEffects Effects, out Font Font, out Media Media)
            {
                  DisplayElementType = this.DisplayElementType;
                  Effects = this.Effects;
                  Font = this.Font;
                  Media = this.Media;
            }

            /// <summary>
            /// Shared starting instance: type TScheduledDisplay, new font effects, the default
            /// font, no media and an empty period list.
            /// </summary>
            public static new ScheduledMessage? Default = new(DisplayElementTypes.TScheduledDisplay, new(), Font.Default, null);
      }
}
