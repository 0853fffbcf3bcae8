/*
 * Describes an arrow control as a record that adds four media paths and an ArrowSource to the
 * common ControlDTO fields. CreateFrom widens an existing ControlDTO into this type, while the
 * protected copy constructor serves record copying such as with-expressions. All five added
 * members are required, so any object initializer must set each of them. Their private readonly
 * fields back init-only properties, so the values are fixed once construction ends.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements
{
    public record ArrowControlDTO : ControlDTO, IArrowControlRO
    {
        private readonly MediaPathDTO both;
        private readonly MediaPathDTO down;
        private readonly MediaPathDTO none;
        private readonly ArrowSource source;
        private readonly MediaPathDTO up;

        /// <summary>
        /// Copies the eleven listed ControlDTO properties from baseobj and fills the arrow-specific
        /// ones with MediaPathDTO.Default and ArrowSource.Arrival; any ControlDTO property not
        /// named here keeps its default.
        /// </summary>
        public static ArrowControlDTO CreateFrom(ControlDTO baseobj)
        {
            return new ArrowControlDTO()
            {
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
                Both = MediaPathDTO.Default,
                Down = MediaPathDTO.Default,
                None = MediaPathDTO.Default,
                Source = ArrowSource.Arrival,
                Up = MediaPathDTO.Default
            };
        }

        public ArrowControlDTO()
        {
        }

        /// <summary>
        /// SetsRequiredMembers lets callers use this constructor without an initializer, since it
        /// copies all five backing fields from original.
        /// </summary>
        [SetsRequiredMembers]
        protected ArrowControlDTO(ArrowControlDTO original) : base(original)
        {
            both = original.both;
            down = original.down;
            none = original.none;
            source = original.source;
            up = original.up;
        }
        public required MediaPathDTO Both
        {
            get { return both; }
            init { both = (value); }
        }

        public required MediaPathDTO Down
        {
            get { return down; }
            init { down = value; }
        }
        public required MediaPathDTO None
        {
            get { return none; }
            init { none = value; }
        }
        public required ArrowSource Source
        {
            get { return source; }
            init { source = value; }
        }

        public required MediaPathDTO Up
        {
            get { return up; }
            init { up = value; }
        }

    }
}
