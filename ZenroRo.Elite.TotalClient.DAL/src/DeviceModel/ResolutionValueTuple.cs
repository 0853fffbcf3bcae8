namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel
{
    /// <summary>
    /// An object to repersent a pairing of video resolution that
    /// is ued to relate the devices perferred resolution when 
    /// doing a grid layout 
    /// </summary>
    public record ResolutionValueTuple
    {
        /// <summary>
        /// Shared instance with both sides 0. Records compare by value, so any 0 by 0 pair equals
        /// this one.
        /// </summary>
        internal static ResolutionValueTuple Default = new ResolutionValueTuple() { Width = 0, Height = 0 };

        /// <summary>
        /// Width of the display area   
        /// </summary>
        public required int Width
        {
            // Required, so every initializer must give a Width even though the default is 0.
            get;
            set;
        } = 0;

        /// <summary>
        /// hHeight of the display area
        /// </summary>
        public required int Height
        {
            // Required, like Width, so it must be set in every initializer.
            get;
            set;
        } = 0;

    }
}
