/*
 * Mutable width and height pair that converts field for field to and from SizeDTO. The two
 * conversions are inverses, so going there and back keeps both numbers.
 */
namespace ZenroRo.ElitePI.DesignerV2
{
      public class Size
      {
            public int Width { get; set; }
            public int Height { get; set; }

            public Abstractions.DesignElements.SizeDTO AsDTO()
            {
                  return new Abstractions.DesignElements.SizeDTO
                  {
                        Width = Width,
                        Height = Height
                  };
            }
            /// <summary>
            /// The DTO must not be null, because its fields are read directly.
            /// </summary>
            public static Size FromDTO(Abstractions.DesignElements.SizeDTO dto)
            {
                  return new Size
                  {
                        Width = dto.Width,
                        Height = dto.Height
                  };
            }
      }
}
