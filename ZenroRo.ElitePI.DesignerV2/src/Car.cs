namespace ZenroRo.ElitePI.DesignerV2
{
    public record Car
    {
        /// <summary>
        /// The shared instance has ordinal 0, so single-car lookups read the "FloorNames0" key.
        /// </summary>
        private static readonly Car _defaultCar = new Car() { Ordinal = 0 };

        public int Ordinal { get; init; }

        /// <summary>
        /// Use this to run all the Static properties providers in singlecar mode or as 
        /// reference for UX tests
        /// </summary>
        public static Car DefaultCar { get { return _defaultCar; } }


    }
}
