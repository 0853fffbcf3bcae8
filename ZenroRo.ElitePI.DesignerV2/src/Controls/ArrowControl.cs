/*
 * Arrow display control that reads four image slots and a direction source from an INI section and
 * turns them into a DTO. Parse first fills the shared control fields through ParseControlBase,
 * then reads the arrow-specific keys. AsDTO lays those values over the base control DTO, and
 * AsVirtualDTO sends the virtual DTO call to it. Building an arrow control back from a DTO is not
 * supported.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System;

namespace ZenroRo.ElitePI.DesignerV2.Controls
{
      public class ArrowControl : Control
      {

            public Media Both { get; set; }
            public Media Down { get; set; }
            public Media None { get; set; }
            public override string Type => "TArrowDisplay";
            public ArrowSource Source { get; set; }

            public Media Up { get; set; }

            /// <summary>
            /// Fills the instance passed in and returns that same instance, so a caller can hand in
            /// a new control or an existing one. Each image key is read as one raw string and
            /// wrapped by Media.FromVirtualPath.
            /// </summary>
            internal static ArrowControl Parse(IniSection section, ArrowControl arrowControl)
            {
                  ParseControlBase(section, arrowControl);
                  arrowControl.None = Media.FromVirtualPath(section.GetValueAsRawStringSingle("NoDisplay"));
                  arrowControl.Both = Media.FromVirtualPath(section.GetValueAsRawStringSingle("BothDirection"));
                  arrowControl.Up = Media.FromVirtualPath(section.GetValueAsRawStringSingle("DwnDirection"));
                  arrowControl.Down = Media.FromVirtualPath(section.GetValueAsRawStringSingle("UpDirection"));
                  // FollowTraveling is read as a boolean turned into 0 or 1, and that number is
                  // cast to ArrowSource.
                  arrowControl.Source = (ArrowSource)section.GetValueAsInt32FromBooleanSingle("FollowTraveling");
                  return arrowControl;
            }
            public virtual ArrowControlDTO AsDTO()
            {
                  // Starts from the base control DTO, then sets only the media placeholders and
                  // the source. Every media property must be set before this call, because its
                  // Placeholder is read directly.
                  return ArrowControlDTO.CreateFrom(base.AsDTO()) with { None = new MediaPathDTO { Placeholder = None.Placeholder }, Both = new MediaPathDTO() { Placeholder = Both.Placeholder }, Up = new MediaPathDTO() { Placeholder = Up.Placeholder }, Down = new MediaPathDTO { Placeholder = Down.Placeholder }, Source = Source };
            }

            /// <summary>
            /// Hides the base factory and always throws NotSupportedException, so an arrow cannot
            /// be built from a DTO.
            /// </summary>
            public static new Abstractions.DesignElements.ArrowControlDTO CreateFromDTO(ControlDTO value) => throw new NotSupportedException("We have not reason to create controls from a DTO Too complex");
            /// <summary>
            /// Lets code that holds a plain Control reference get the arrow-specific DTO through
            /// the virtual call.
            /// </summary>
            public override ControlDTO AsVirtualDTO()
            {
                  return AsDTO();
            }

      }
}
