/*
 * Describes a text effect with a color, a depth, a direction and a style, as a sealed record over
 * private fields, and converts it to a TextEffectDTO. The default constructor creates a new Color
 * so that AsDTO has one to convert. The private copy constructor supports with expressions by
 * copying all four fields.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.ElitePI.DesignerV2
{
      public sealed record TextEffect
      {
            Color _color;
            int _depth;
            EffectDirection _direction;
            EffectStyle _style;
            public Color Color { get => _color; set => _color = value; }
            public int Depth { get => _depth; set => _depth = value; }
            public EffectDirection Direction { get => _direction; set => _direction = value; }
            public EffectStyle Style { get => _style; set => _style = value; }

            /// <summary>
            /// Color converts through its own AsDTO; depth, direction and style pass through
            /// unchanged.
            /// </summary>
            internal TextEffectDTO AsDTO()
            {
                  return new TextEffectDTO
                  {
                        Color = Color.AsDTO(),
                        Depth = Depth,
                        Direction = Direction,
                        Style = Style,
                  };
            }
            public TextEffect()
            {
                  _color = new();
            }

            /// <summary>
            /// Private because the record is sealed. With expressions call it to copy all four
            /// fields.
            /// </summary>
            private TextEffect(TextEffect original)
            {
                  _color = original._color;
                  _depth = original._depth;
                  _direction = original._direction;
                  _style = original._style;
            }
      }
}
